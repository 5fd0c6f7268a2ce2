using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;
using Plugin.BluetoothLE.Simulation;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J32: the info screen of a QuickCollect with core firmware r41 finds the server's r42, downloads
// its image and offers the update; the update screen writes the image to the sensor, which
// restarts, is connected again and reports r42, with no update offered any more.
public class FirmwareUpdateTests
{
    [Fact]
    public async Task ServersImageIsWrittenToTheSensorWhichThenReportsTheNewRevision()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var device = SensorSteps.SwitchOn(new QuickCollect1Device(Guid.NewGuid()));
        var (devices, _) = await SensorSteps.Connect("CMDT-391 100123");
        await devices.DeviceSelected(0);
        var (infoView, info) = FakeView.Create<IDeviceInfoView>();
        var presenter = new DeviceInfoPresenter(infoView);
        await presenter.Init();
        presenter.PostInit();
        Assert.Single(info.Of(nameof(IDeviceInfoView.OnShowUpdateFirmwareTime)));

        presenter.PerformOtaClicked();
        var (view, screen) = FakeView.Create<IDeviceOtaView>();
        var ota = new DeviceOtaPresenter(view);
        await ota.Init();
        await Until(() => screen.Of(nameof(IDeviceOtaView.OnSuccess)).Any());
        Assert.Equal(100, screen.Last<int>(nameof(IDeviceOtaView.OnProgress)));
        await Until(() => device.Status == Plugin.BluetoothLE.ConnectionStatus.Connected);
        ota.Dispose();

        (infoView, info) = FakeView.Create<IDeviceInfoView>();
        presenter = new DeviceInfoPresenter(infoView);
        await presenter.Init();
        var rows = info.Last<List<DeviceSectionViewModel>>(nameof(IDeviceInfoView.OnViewModelsCreated)).SelectMany(s => s.Rows);
        Assert.Equal("42", rows.Single(r => r.AutomationId == "DeviceInfo.device_core_fw").TextRight);
        Assert.Empty(info.Of(nameof(IDeviceInfoView.OnShowUpdateFirmwareTime)));
        devices.Cleanup();
    }
}
