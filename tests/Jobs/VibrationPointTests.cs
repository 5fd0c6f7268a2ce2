using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Tests.Support;
using Plugin.BluetoothLE.Simulation;
using Sensor.Sensors.QuickCollect;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J17: on the vibration point the default QuickCollect is connected by itself; a measurement with
// a faulty external sensor fails the ICP check and stores nothing; without it, the acceleration
// signature (waveform and spectrum) and the 3-in-1 velocity, envelope (spectra) and temperature
// are stored, each with its alarm.
public class VibrationPointTests
{
    [Fact]
    public async Task DefaultSensorConnectsFailsTheIcpCheckThenMeasuresAndStores()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        await app.Get<IRoutesSyncService>().PerformDownload(_ => { }, _ => { });
        var device = SensorSteps.SwitchOn(new QuickCollect1Device(Guid.NewGuid()) { Velocity = 5 });
        await SensorSteps.MakeDefault("CMDT-391 100123");
        await RouteWalkData.OpenPoint(app, Seed.Floc1, "r-1", Seed.Asset1, Seed.PtVel);
        var (view, screen) = FakeView.Create<IMeasurementLocationView>();
        var presenter = new MeasurementLocationPresenter(view, null, null, null);
        await presenter.Init();
        await Until(() => screen.Of(nameof(IMeasurementLocationView.OnSetUiState)).Any(a => (DeviceNodeUiState)a[0] == DeviceNodeUiState.Connected));
        Assert.Equal("1480", screen.Last<string>(nameof(INodeView.SetTextInputValue)));

        // An external sensor with an open circuit: the ICP check stops the measurement.
        device.IcpStatus = 3;
        await presenter.StartMeasurement();
        Assert.Equal(Types.ICPStatus, app.Get<IMeasurementLocationService>().QcIcpStatusError.Type);
        Assert.Null(await Stored<IMeasurement>(Seed.PtVel));
        device.IcpStatus = 0;
        await presenter.StartMeasurement();

        var (acc, vel, env) = (await Stored<ISignatureMeasurement>(Seed.PtAcc), await Stored<ISignatureMeasurement>(Seed.PtVel), await Stored<ISignatureMeasurement>(Seed.PtEnv));
        var temp = await Stored<INumericValueMeasurement>(Seed.PtTemp);
        Assert.Equal((4096, 1601, AlarmStatus.GOOD), (acc.TimeWaveForm.Count, acc.Spectrum.Count, acc.MeasurementAlarmStatus));
        // 5 mm/s at running speed and 35 % of it at twice that: 5.3 mm/s, past the 4.5 alert limit.
        Assert.Equal((801, AlarmStatus.ALERT), (vel.Spectrum.Count, vel.MeasurementAlarmStatus));
        Assert.InRange(vel.Overall, 5.1, 5.5);
        Assert.Equal((401, AlarmStatus.GOOD), (env.Spectrum.Count, env.MeasurementAlarmStatus));
        Assert.Equal((38.0, AlarmStatus.GOOD), (Math.Round(temp.Value), temp.MeasurementAlarmStatus));
        Assert.False(screen.Last<bool>(nameof(IMeasurementLocationView.OnShowMeasureButton)));
        presenter.Dispose();

        async Task<T> Stored<T>(string pointId) where T : IMeasurement =>
            await app.Get<IMeasurementService>().GetLatestMeasurementByPointId<T>(pointId, "r-1");
    }
}
