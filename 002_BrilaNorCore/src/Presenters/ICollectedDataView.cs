/*
 * View contract for collected measurement data, which also offers the ICP status error dialogs of
 * IQuickCollectICPStatusErrorDialogs. A presenter fills or appends measurement rows and reports
 * progress. It switches between retake, delete and continue buttons and asks for delete
 * confirmation or a sensor reconnect through callbacks. It closes with an action telling the
 * caller what happened.
 */
namespace BrilaNor.Core.Presenters;

using System;
using System.Collections.Generic;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;

/// <summary>
/// Outcome passed to Close; None is the default when nothing follows.
/// </summary>
public enum CollectedDataViewAction
{
    None,
    ContinueToNextPoint,
    MeasurementDeleted,
}

public interface ICollectedDataView : IQuickCollectICPStatusErrorDialogs
{
    /// <summary>
    /// Replaces all rows; each inner list is one group of measurement view models, while
    /// AppendMeasurement adds a single group.
    /// </summary>
    void SetMeasurements(List<List<MeasurementViewModel>> data);
    void AppendMeasurement(List<MeasurementViewModel> data);
    void SetProgress(string progress, XString currentMeasurementType);
    void Close(CollectedDataViewAction action = CollectedDataViewAction.None);
    void SetCollectionFailedHeaderVisible(bool visible);
    /// <summary>
    /// Returns the user's answer through the callback, not as a return value.
    /// </summary>
    void ConfirmDeleteMeasurements(Action<bool> result);
    void ShowCancelButton(bool show);
    void DisableCancelButton();
    void ShowRetakeMeasurementsButton();
    void ShowDeleteAndContinueButtons();
    void HideButtons();
    void ShowAlertToConnectToSensor(Action okAction);
    void SetRetakeButtonEnabled(bool enabled);
    void ShowReconnectDialog(Action onOk);
    void GoToDevicesTab();
    void SetReconnectSensorLabelVisible(bool visible, XString text);
    void ShowProgressAnimation(bool show);
    void SetTitle(string title);
    void SetAutomationIds(string retakeId, string deleteId, string continueId, string closeId);
}
