/*
 * Contracts for a sensor's info screen. The payload names the sensor and the row kinds build its
 * sections. View callbacks cover connection, battery, firmware checks and updates, and a list of
 * UI states describes a device connection.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;
using BrilaNor.Core.Utils;

/// <summary>
/// Row kinds in the device info sections: name, lubricant, switch, value and grease density.
/// </summary>
public enum DeviceInfoRowType
{
    DeviceNameRow,
    LubricantRow,
    SwitchRow,
    ValueRow,
    GreaseDensityRow,
}

public interface IDeviceInfoPayload
{
    string SensorId { get; }
    void Populate(string sensorId);
}
public interface IDeviceInfoView
{
    void OnDeviceGotDisconnected();
    void OnViewModelsCreated(List<DeviceSectionViewModel> sectionViewModels);
    void OnBatteryLow();
    void OnCheckFirmwareDone();
    void OnCheckFirmwareStart();
    /// <summary>
    /// minutes is a float, so a fractional update time can be shown.
    /// </summary>
    void OnShowUpdateFirmwareTime(float minutes);
    void OnShowUpdateQuickCollect2Firmware();
    void OnOpenQuickCollectApp();
    void OnHideUpdateFirmwareTime();
    void OnDeviceName(XString name);
    void OnPerformOta();
    void SetAutomationIds(string disconnectButtonId, string emptyStateTextId);
    void OnInvalidGreaseDensity(XString message);
}
/// <summary>
/// Connection states for a device, from initial or no default found through connecting to
/// connected, error or timed out.
/// </summary>
public enum DeviceNodeUiState
{
    Initial,
    NoDefaultFound,
    Disconnected,
    Connecting,
    Connected,
    Error,
    TimedOut,
}
