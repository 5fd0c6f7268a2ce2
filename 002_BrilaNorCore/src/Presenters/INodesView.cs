/*
 * View contract for a page that steps through nodes. It sets all nodes, or one with a direction,
 * plus titles, metadata counts and progress. It shows or hides navigation and action controls,
 * presents options and alerts, and can confirm closing with deletion.
 */
namespace BrilaNor.Core.Presenters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Utils;

public interface INodesView
{
    /// <summary>
    /// direction tells the view which way the move went, or None.
    /// </summary>
    void SetNode(MegaNode node, Direction direction);
    void SetNodes(List<MegaNode> nodes);
    void SetTitle(string title);
    void SetPointPageTexts(string assetName, string pointName);
    void SetSummaryAssetNameTitle(string assetName);
    /// <summary>
    /// Counts arrive as ready-made strings for photos, audio and notes.
    /// </summary>
    void SetMetaDataCount(string photoCount, string audioCount, string noteCount);
    void Close();
    void PresentMoreOptions(List<XString> options, Action<int> onResult);
    void BeginEditingAsset();
    void SetFunctionalLocationProgress(double progress, bool animated);
    void ShowMetadataView();
    void SetShowContinueButton(bool show);
    void ShowTrend(List<string> pointIds, string routeId);
    void SetMoreButtonVisible(bool visible);
    void SetNextButtonHidden(bool hide);
    void SetPreviousButtonHidden(bool hide);
    void SetMetadataBarHidden(bool hide);
    void SetPointNameLabelHidden(bool hide);
    void ShowErrorAlert(XString title, XString message);
    void ShowInsufficientDataErrorAlert(XString title, XString message);
    void SetShowAdditionalFileButton();
    /// <summary>
    /// Resolves to the user's answer to closing and deleting measurements.
    /// </summary>
    Task<bool> ConfirmCloseAndDeleteMeasurements();
    void SetAutomationIds(string continueButtonId, string cameraButtonId, string audioButtonId, string noteButtonId, string doneButtonId);
}
