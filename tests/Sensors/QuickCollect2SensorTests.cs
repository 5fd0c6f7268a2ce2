/*
 * Runs the QuickCollect 2 sensor class over a simulated Bluetooth LE adapter holding one simulated
 * device. A scan returns the device with its advertisement, and the sensor built from both reads
 * its identity before any connection. Connect then completes DeviceFullyConnectedSource, and only
 * after that are settings written and measurements started. Each callback the sensor calls is
 * turned into a TaskCompletionSource, awaited with a timeout, so a callback that never comes fails
 * the test instead of hanging it. The second test drops the link while a measurement runs and
 * expects both the failure callback and the disconnect event.
 */
using System.Reactive.Linq;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.Device;
using BrilaNor.Tests.Support;
using Foundation;
using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Simulation;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect2;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;
using static Sensor.Sensors.QuickCollect.QuickCollectConstants;

namespace BrilaNor.Tests.Sensors;

// The QuickCollect 2 sensor class against the simulated CMDT-392 where no job's screen takes it (its
// live overalls are the live reading's, SensorScreenTests): identity from the advertisement, a signature
// measurement with the settings written, and a link lost during a measurement.
public class QuickCollect2SensorTests
{
    [Fact]
    public async Task ConnectsAndTakesSignatureWithWrittenSettings()
    {
        var app = await TestApp.StartAsync();
        var adapter = new SimulatedAdapter();
        // The model, firmware and serial given here come back through the advertisement as the
        // values checked below; the amplitude of 5 is the peak the spectrum, the waveform and the
        // overall value must show.
        var device = new QuickCollect2Device(Guid.NewGuid(), "CMDT-392", "39200417", model: 1, coreFirmware: "1.4.2") { VelocityAmplitude = 5 };
        adapter.Add(device);
        CrossBleAdapter.Current = adapter;

        // FirstAsync ends the scan at its first result, which is this device, the only one added.
        var found = await adapter.Scan(new ScanConfig()).FirstAsync();
        var sensor = new QuickCollect2Sensor(found.Device, app.Get<IMainThreadScheduler>(), app.Get<ILogger>(), found.AdvertisementData);
        Assert.Equal(("39200417", QuickCollectModelNumber.CMDT_392_EX, "1.4.2"), (sensor.Serial, sensor.ModelNumber, sensor.Mk24CoreFirmwareRevision));

        sensor.Connect();
        // WaitAsync throws after 10 seconds, and the result must also be true.
        Assert.True(await sensor.DeviceFullyConnectedSource.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal((ConnectionStatus.Connected, QuickCollectMeasureStatus.Idle), (sensor.ConnectionStatus, sensor.CurrentMeasureStatus));

        var settings = DefaultSensorSettingsService.CreateDefaultDataStatus(MeasurementType.Velocity);
        var written = new TaskCompletionSource<WriteCommandStatus>();
        // SetResult throws if the callback runs more than once.
        sensor.WriteSettings("pt-vel", settings, s => written.SetResult(s));
        Assert.Equal(WriteCommandStatus.Success, await written.Task);
        var signature = new TaskCompletionSource<ISignatureData>();
        // A failure sets an exception, so the await below rethrows it and the test fails.
        sensor.StartSignatureMeasurement("pt-vel", d => signature.SetResult(d), onFailed: () => signature.SetException(new Exception("failed")));
        var data = await signature.Task.WaitAsync(TimeSpan.FromSeconds(15));

        // The same settings object that was written is compared with the configuration the
        // measurement reports.
        Assert.True(data.Configuration.SettingsEquals(settings));
        // 2560 samples/s and 4096 samples: 1600 lines to 1000 Hz; the peak at the vibration's line and amplitude.
        Assert.Equal((4096, 1601), (data.LatestTimeWaveForm.TWF.Count, data.LatestSpectrum.FFTSpectrum.Count));
        // The 0.32 Hz tolerance is just over half of one line's width: 1000 Hz over 1600 lines is
        // 0.625 Hz per line.
        Assert.Equal(device.Frequency, data.LatestSpectrum.MaxValue.Frequency, 0.32);
        Assert.Equal(5, data.LatestSpectrum.MaxValue.Value, 0.15);
        Assert.Equal(5, data.LatestTimeWaveForm.TWF.Max(p => p.YAxisValue), 0.2);
        // Peak detection: half the true peak to peak.
        Assert.Equal(5, data.OverallValue, 0.15);
    }

    [Fact]
    public async Task LinkLostDuringMeasurementFailsItAndReportsTheDisconnect()
    {
        var app = await TestApp.StartAsync();
        var adapter = new SimulatedAdapter();
        var device = new QuickCollect2Device(Guid.NewGuid(), "CMDT-392", "39200418");
        adapter.Add(device);
        // The sensor is built on the device object this scan returned, so it talks to this
        // adapter.
        var found = await adapter.Scan(new ScanConfig()).FirstAsync();
        var sensor = new QuickCollect2Sensor(found.Device, app.Get<IMainThreadScheduler>(), app.Get<ILogger>(), found.AdvertisementData);
        sensor.Connect();
        Assert.True(await sensor.DeviceFullyConnectedSource.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // Subscribed before the link drops so the event can't be missed; TrySetResult allows it to
        // be raised more than once.
        var disconnected = new TaskCompletionSource();
        sensor.OnDisconnected += () => disconnected.TrySetResult();

        // The route measurement waits for onCompleted or onFailed; a lost link must give the latter.
        var failed = new TaskCompletionSource();
        // Nothing is done with the result; only onFailed matters here.
        sensor.StartAllInOneMeasurement("pt-1", _ => { }, onFailed: () => failed.SetResult());
        // Dropped right after the start, so the link is lost while the measurement runs.
        device.DropConnection();

        // Both the failure and the disconnect must come within 5 seconds.
        await Task.WhenAll(failed.Task, disconnected.Task).WaitAsync(TimeSpan.FromSeconds(5));
        // After the failure no measurement is left in progress.
        Assert.False(sensor.IsMeasuring());
        Assert.Equal(ConnectionStatus.Disconnected, sensor.ConnectionStatus);
    }
}
