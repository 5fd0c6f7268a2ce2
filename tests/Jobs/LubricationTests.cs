using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Tests.Support;
using Plugin.BluetoothLE.Simulation;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J16: on the lubrication point (5 gram planned) the connected grease gun is sent the point's
// settings, dispenses, and the total it reports is stored as the point's measurement.
public class LubricationTests
{
    [Fact]
    public async Task GunIsSentThePointsSettingsAndTheDispensedTotalIsStored()
    {
        TLGB20Device gun = null;
        // 4 strokes of 1.3 cm³ at 0.90 g/cm³.
        var stored = await Lubricate("TLGB20 Bay 3", () => gun = SensorSteps.SwitchOn(new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 3", "TL-20-0042")), () => gun.PullTrigger(4));
        Assert.Equal((4.68, "gram", AlarmStatus.NOT_CONFIGURED), (Math.Round(stored.Value, 3), stored.Unit, stored.MeasurementAlarmStatus));
    }

    /// <summary>Connects the gun from the devices tab, opens the point and waits for the stored total.</summary>
    internal static async Task<INumericValueMeasurement> Lubricate(string gunName, Action switchOn, Action pullTrigger)
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        await app.Get<IRoutesSyncService>().PerformDownload(_ => { }, _ => { });
        switchOn();
        var (devices, _) = await SensorSteps.Connect(gunName);
        await RouteWalkData.OpenPoint(app, Seed.Floc1, "r-1", Seed.Asset1, Seed.PtLube);
        var (view, screen) = FakeView.Create<ILubricationView>();
        var presenter = new LubricationPresenter(view);
        await presenter.Init();
        await Until(() => screen.Of(nameof(IGreaseGunView.HideProgress)).Any());
        pullTrigger();

        INumericValueMeasurement stored = null;
        await Until(async () => (stored = await app.Get<IMeasurementService>().GetLatestMeasurementByPointId<INumericValueMeasurement>(Seed.PtLube, "r-1")) != null);
        Assert.Equal(stored.Value.ToString("0.##"), screen.Last<string>(nameof(ILubricationView.SetActualAmount)));
        devices.Cleanup();
        return stored;
    }
}

// J16 in demo mode: started with UseMockCGG (a launch flag, on for the rest of the process, so this
// test runs last), the demo gun dispenses the planned amount by itself.
public class DemoModeTests
{
    [Fact]
    public async Task DemoGunDispensesThePlannedAmountInDemoMode()
    {
        AppFeatureFlags.SetFlags("app", new[] { "UseMockCGG" });
        // Whole strokes of 1.17 g up to the 5 g planned.
        var stored = await LubricationTests.Lubricate("TLGB20 Demo", () => { }, () => { });
        Assert.Equal(5.85, stored.Value, 3);
    }
}
