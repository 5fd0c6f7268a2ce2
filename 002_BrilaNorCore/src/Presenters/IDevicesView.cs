/*
 * View contract for the devices list, with permission and banner support inherited. It reacts to
 * Bluetooth being on or off, to scanning and to list updates. It can report a connection or a
 * failed one and navigate to device info.
 */
namespace BrilaNor.Core.Presenters;

using System.Collections.Generic;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewModels;
using Sensor;

public interface IDevicesView : IPermissionView, IBannerView
{
    void OnBluetoothDisabled();
    void OnBluetoothEnabled();
    void OnScanning(bool scanning);
    void OnDeviceListUpdated(List<DeviceViewModel> sensorVmList);
    void NavigateToDeviceInfo();
    void OnDeviceConnected();
    void ShowConnectionFailedAlert();
    void SetAutomationIds(string sensorListId);
}
