using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;
using Plugin.BluetoothLE.Simulation;
using Sensor.Sensors.TLGB20.TLGB20Models;
using static BrilaNor.Core.Presenters.TLGB20DebugPresenter;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J33: the grease gun's debug screen sends a command, reads a setting, sends lubrication settings
// and shows the gun's answers, statuses and dispensed totals.
public class GreaseGunDebugTests
{
    [Fact]
    public async Task DebugCommandsReachTheGunAndItsAnswersAreShown()
    {
        await TestApp.StartAsync();
        var gun = SensorSteps.SwitchOn(new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 3", "TL-20-0042"));
        var (devices, _) = await SensorSteps.Connect("TLGB20 Bay 3");
        var (view, screen) = FakeView.Create<ITLGB20DebugView>();
        var presenter = new TLGB20DebugPresenter(view);
        presenter.Init();
        Assert.Equal("TL-20-0042", screen.Last<Dictionary<string, string>>(nameof(ITLGB20DebugView.OnGreaseGunInfo))["SerialNumber"]);

        await presenter.SendCommand(TLGB20Command.SetFlashlight, BitConverter.GetBytes(1));
        await presenter.IsFlashlightOn();
        await presenter.SendLubricationSettings(2, LubricationUnit.Cm3);
        await Until(() => screen.Of(nameof(ITLGB20DebugView.OnLubricationStatus)).Count == 2);
        gun.PullTrigger(2);
        await Until(() => screen.Of(nameof(ITLGB20DebugView.OnLubricationStatus)).Count == 4);

        Assert.True(gun.FlashlightOn);
        Assert.Equal("Command response\nCommand: SetFlashlight\nSuccess: YES", screen.Last<string>(nameof(ITLGB20DebugView.OnCommandResponse)));
        Assert.Equal("Yes", screen.Last<Dictionary<string, string>>(nameof(ITLGB20DebugView.OnGreaseGunInfo))["FlashlightOn"]);
        Assert.Equal(new[] { "Initialized", "Ready", "Lubricating", "Done" }, screen.Of(nameof(ITLGB20DebugView.OnLubricationStatus)).Select(a => a[0]));
        Assert.Equal(new[] { "TotalQuantity: 1.2999999523162842", "TotalQuantity: 2.5999999046325684" }, screen.Of(nameof(ITLGB20DebugView.OnData)).Select(a => a[0]));
        devices.Cleanup();
    }
}
