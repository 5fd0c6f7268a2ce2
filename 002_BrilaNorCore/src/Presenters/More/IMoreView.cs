/*
 * Contract for the More menu, which also shows banners. A presenter fills the item list, asks the
 * view to open sub-screens, show dialogs or share a file by path, and hands the logout
 * confirmation prompt the logout action as a callback.
 */
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

public interface IMoreView
	: IBannerView
{
	void OnLoggedOut();
	void OnUpdateView(IEnumerable<MoreItem> items);
	void OnOpenCompanySelector();
	void OnOpenDownloadSettings();
	void OnOpenUnitSelection();
	void OnOpenUserLicenseAgreement();
	void OnOpenPrivacyPolicy(string privacyPolicyUrl);
	void OnOpenAcknowledgments();
	void OnOpenSupport();
	void OnOpenMeasurementSupport();
	void OnShowDialog(XString title, XString message);
	void OnRequestLogout(XString title, XString message, XString logout, XString cancel, Action logoutAction);
	void OnPromptCannotLogoutWhenDownloading(XString title, XString message);
	void OnShareFile(string path);
}
