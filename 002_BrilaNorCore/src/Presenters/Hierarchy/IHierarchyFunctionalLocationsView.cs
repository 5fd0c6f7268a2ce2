using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy;

/// <summary>
/// Screen contract for a plant's functional locations; it also shows banners through IBannerView.
/// </summary>
public interface IHierarchyFunctionalLocationsView
	:IBannerView
{
	void SetSelectedPlant(string plantName);
	void SetSelectedPlantPlaceholder(XString placeholder);
	/// <summary>
	/// Reports both the download state and a progress fraction, so the view can tell the stages
	/// apart as well as how far along it is.
	/// </summary>
	void SetDownloadProgress(PlantDownloadState state, float progress);
	/// <summary>
	/// Replaces the whole list of functional locations rather than adding to it.
	/// </summary>
	void SetFlcs(List<HierarchyFlcViewModel> flcs);
	/// <summary>
	/// Shown in place of the list when there is nothing to display; HideEmptyState undoes it.
	/// </summary>
	void ShowEmptyState(XString title, XString label);
	void HideEmptyState();
	void ShowFunctionalLocation(string flcId);
	void ShowUploadProgress(double progress);
	void HideUploadProgress();
	void ShowNumberOfAssetsWaiting(int numberOfAssets);
	void SetAutomationIds(string emptyStateMessageId);
	void ShowAlert(XString alertTitle, XString alertMessage);
	/// <summary>
	/// Lets the presenter block input while a download or upload is running.
	/// </summary>
	void SetUserInteractionEnabled(bool enabled);
	/// <summary>
	/// The label and the date are passed separately, so the date text stays out of the XString.
	/// </summary>
	void SetPlantUpdatedAtText(XString text, string dateText);

	/// <summary>
	/// Displays an error on how to recover from failing to update plant
	/// </summary>
	/// <param name="errorTitle">Title of the error display</param>
	/// <param name="errorText">The content of the error display</param>
	Task PlantUpdateFailed(XString errorTitle, XString errorText);

	/// <summary>
	/// Toggles the visibility of the update plant button
	/// </summary>
	/// <param name="show">Show or hide</param>
	void ShowUpdatePlantView(bool show);
}
