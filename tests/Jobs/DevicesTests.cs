using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.ViewModels;
using BrilaNor.Tests.Support;
using Plugin.BluetoothLE.Simulation;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J30: the devices tab lists the simulated QuickCollect, connects it on a tap, badges it when the
// server's firmware record is newer, marks it default once set on its info screen, and lists it
// as not connected after the info screen's disconnect.
public class DevicesTests
{
    [Fact]
    public async Task FoundSensorConnectsGetsTheFirmwareBadgeBecomesDefaultAndDisconnects()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        // Core firmware r41; the server's record is r42.
        SensorSteps.SwitchOn(new QuickCollect1Device(Guid.NewGuid()));
        var (devices, screen) = await SensorSteps.Connect("CMDT-391 100123");
        await Until(() => SensorSteps.Rows(screen).Single().NewerMK24FirmwareRevisionExists);

        await devices.DeviceSelected(0);
        Assert.Single(screen.Of(nameof(IDevicesView.NavigateToDeviceInfo)));
        var info = new DeviceInfoPresenter(FakeView.Create<IDeviceInfoView>().View);
        await info.Init();
        info.PostInit();
        info.DefaultSwitchChanged(true);
        info.CurrentDevice.Disconnect();
        info.Cleanup();
        devices.Init();

        await Until(() => SensorSteps.Rows(screen) is [{ VmState: DeviceViewModel.State.NotConnected, IsDefault: true }]);
        Assert.Equal(info.CurrentDevice.ID.ToString(), app.Get<IDefaultSensorsService>().GetDefaultSensors().Sensors.Single().ID);
        devices.Cleanup();
    }
}
