/*
 * View contract for the main tab bar. It opens the store, onboarding and company selector, and
 * sets tab automation ids and the company name. It returns to login and shows session refresh,
 * required update and busy alerts.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;
using BrilaNor.Core.Utils;
using System.Threading.Tasks;

public interface IMainTabBarView
{
    void OnGoToStore(string url);
    void OnShowOnboardingScreens();
    /// <summary>
    /// The view reports its outcome by completing tcs, which the caller can await.
    /// </summary>
    void OnShowCompanySelector(TaskCompletionSource<bool> tcs);
    void OnSetAutomationIds(Dictionary<AppTabs, string> ids);
    void OnSetCompanyName(string companyName);
    void GoToLoginView();
    /// <summary>
    /// didConfirm tells whether the user confirmed the refresh; password is for signing in again.
    /// </summary>
    Task<(bool didConfirm, string password)> OnShowRefreshSessionAlert(XString title, XString message, XString logout, XString cancel);
    /// <summary>
    /// url comes with the texts, for the confirm action to use.
    /// </summary>
    void OnShowUpdateRequiredInfo(XString title, XString message, XString confirm, XString cancel, string url);
    void ShowDownloadOrUploadInProgressAlert(XString title, XString message);
}
