/*
 * View contract for a measurement location, inheriting the node view. It shows Bluetooth state,
 * device UI state and battery level, and toggles measuring and navigation. It shows errors and
 * results, and asks to confirm using an extension sensor.
 */
namespace BrilaNor.Core.Presenters;
using System.Threading.Tasks;
using BrilaNor.Core.Utils;

public interface IMeasurementLocationView : INodeView
{
    void OnBluetoothStatus(bool bluetoothOn);
    void OnSetUiState(DeviceNodeUiState uiState);
    void SetDeviceBatteryLevel(int batteryLevel);
    void AllowNavigation(bool allowNavigation);
    void OnShowMeasureButton(bool show);
    void OnShowCollectedData();
    /// <summary>
    /// details is plain text beside the localized title and text.
    /// </summary>
    void OnShowError(XString title, XString text, string details);
    void SetAutomationIds(string viewCollectedDataButtonId, string collectDataButtonId, string rpmFieldId);
    void ShowResultView();
    Task<bool> ConfirmUseExtensionSensor(XString title, XString message);
}
