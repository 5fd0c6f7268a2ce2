using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.Users;
using BrilaNor.Tests.Support;
using Plugin.BluetoothLE.Simulation;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J31: the info screen of the connected grease gun shows what the gun reports; the name and the
// grease density entered in its rows are written to the gun, the lubricant is kept for the gun.
public class DeviceInfoTests
{
    [Fact]
    public async Task GunInfoShowsItsDataAndWritesNameAndDensityToTheGun()
    {
        var app = await TestApp.StartAsync();
        var gun = SensorSteps.SwitchOn(new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 3", "TL-20-0042"));
        var (devices, _) = await SensorSteps.Connect("TLGB20 Bay 3");
        await devices.DeviceSelected(0);
        var (view, screen) = FakeView.Create<IDeviceInfoView>();
        var info = new DeviceInfoPresenter(view);
        await info.Init();
        info.PostInit();

        var rows = screen.Last<List<DeviceSectionViewModel>>(nameof(IDeviceInfoView.OnViewModelsCreated)).SelectMany(s => s.Rows).ToList();
        Assert.Equal(new[] { "TLGB20 Bay 3", "0.9", null, "TL-20-0042", "2.1.3", "87%" }, rows.Where(r => r.RowType != DeviceInfoRowType.SwitchRow).Select(r => r.TextRight));
        DeviceInfoViewModel Row(DeviceInfoRowType type) => rows.Single(r => r.RowType == type);
        Row(DeviceInfoRowType.DeviceNameRow).OnInputCompletedAction("Bay 3 north");
        Row(DeviceInfoRowType.LubricantRow).OnInputCompletedAction("Lithium EP2");
        Row(DeviceInfoRowType.GreaseDensityRow).OnInputCompletedAction("1,17");
        Row(DeviceInfoRowType.GreaseDensityRow).OnInputCompletedAction("3");

        await Until(() => Row(DeviceInfoRowType.GreaseDensityRow).TextRight == "1.17" && info.CurrentDevice.Name == "Bay 3 north");
        Assert.Equal("Lithium EP2", app.Get<IAppSettings>().GetValue(info.CurrentDevice.ID.ToString(), null));
        Assert.Equal((1.17f, "Bay 3 north"), (gun.GreaseDensity, gun.Advertisement.LocalName));
        Assert.Single(screen.Of(nameof(IDeviceInfoView.OnInvalidGreaseDensity)));
        info.Cleanup();
        devices.Cleanup();
    }
}
