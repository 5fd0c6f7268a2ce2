using BrilaNor.Core.Presenters;
using BrilaNor.Core.ViewModels;
using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Simulation;

namespace BrilaNor.Tests.Support;

/// <summary>
/// The steps the sensor jobs start from: a simulated sensor switched on within range of the
/// app's radio, and connecting it from the devices tab as DevicesFragment does.
/// </summary>
public static class SensorSteps
{
    public static T SwitchOn<T>(T device) where T : SimulatedDevice
    {
        ((SimulatedAdapter)CrossBleAdapter.Current).Add(device);
        return device;
    }

    /// <summary>Opens the devices tab, taps the sensor's row once listed and waits until it shows connected.</summary>
    public static async Task<(DevicesPresenter Presenter, FakeView Screen)> Connect(string name)
    {
        var (view, screen) = FakeView.Create<IDevicesView>();
        var presenter = new DevicesPresenter(view, false);
        presenter.Init();
        await Wait.Until(() => Rows(screen).Any(r => r.SerialNumber == name));
        await presenter.DeviceSelected(Array.FindIndex(Rows(screen), r => r.SerialNumber == name));
        await Wait.Until(() => Rows(screen).Any(r => r.SerialNumber == name && r.VmState == DeviceViewModel.State.Connected));
        return (presenter, screen);
    }

    /// <summary>
    /// Connects the sensor from the devices tab, switches "set as default" on on its info screen
    /// and disconnects it there, as a user who sets up the sensor before a route does.
    /// </summary>
    public static async Task MakeDefault(string name)
    {
        var (devices, screen) = await Connect(name);
        await devices.DeviceSelected(Array.FindIndex(Rows(screen), r => r.SerialNumber == name));
        var info = new DeviceInfoPresenter(FakeView.Create<IDeviceInfoView>().View);
        await info.Init();
        info.PostInit();
        info.DefaultSwitchChanged(true);
        info.CurrentDevice.Disconnect();
        info.Cleanup();
        devices.Cleanup();
    }

    /// <summary>The rows the devices list shows now.</summary>
    public static DeviceViewModel[] Rows(FakeView screen) =>
        (screen.Of(nameof(IDevicesView.OnDeviceListUpdated)).LastOrDefault()?[0] as List<DeviceViewModel>)?.ToArray() ?? [];
}
