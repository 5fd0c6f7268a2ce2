using System.Reactive.Linq;
using BrilaNor.Tests.Support;
using Foundation;
using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Simulation;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollect.Ota;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;
using static Sensor.Sensors.QuickCollect.QuickCollectConstants;

namespace BrilaNor.Tests.Sensors;

// QuickCollectSensor (QC1) against the simulated radio: found by its advertisement, connected,
// read, streamed and measured.
public class QuickCollectSensorTests
{
    [Fact]
    public async Task FindsConnectsReadsStreamsAndMeasuresAllInOne()
    {
        var (sensor, device, callback) = await ConnectedSensor();

        Assert.Equal((QuickCollectModelNumber.CMDT_391, "100123", "41", "CMDT-391 100123"),
            (sensor.ModelNumber, sensor.Serial, sensor.Mk24CoreFirmwareRevision, sensor.Name));
        Assert.Equal(device.BatteryLevel, sensor.BatteryLevel);
        await Wait.Until(() => { lock (callback.Statuses) return callback.Statuses.Contains(ConnectionStatus.Connected); });

        var overall = new List<QuickCollectOverallData>();
        sensor.StartOverallMeasurement(d => { lock (overall) overall.Add(d); });
        await Wait.Until(() => { lock (overall) return overall.Count >= 3; });
        sensor.StopOverallMeasurement();
        Assert.All(overall, d =>
        {
            Assert.InRange(d.Velocity, 2.8, 3.2);
            Assert.InRange(d.Temperature, 38.0, 38.4);
        });

        var led = new TaskCompletionSource<WriteCommandStatus>();
        sensor.TurnOffLED(s => led.TrySetResult(s));
        Assert.Equal(WriteCommandStatus.Success, await led.Task);
        Assert.Equal(ExternalSensorICPStatus.NotConnectedSensorDisabled, sensor.GetExternalSensorICPStatus());
        Assert.Null(sensor.Validate(ExternalSensorUsage.Polling));

        var fft = new TaskCompletionSource<QuickCollectFFTData>();
        sensor.StartAllInOneMeasurement("point-1", d => fft.TrySetResult(d), null, () => fft.TrySetException(new Exception("failed")));
        var data = await fft.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((801, 401), (data.VelocitySpectrum.FFTSpectrum.Count, data.GeSpectrum.FFTSpectrum.Count));
        Assert.InRange(data.VelocitySpectrum.MaxValue.Frequency, 22.5, 27.5);
        Assert.Equal(107.5, data.GeSpectrum.MaxValue.Frequency);
        Assert.InRange(data.OverallVelocity, 2.8, 3.2);
        Assert.InRange(data.OverallGe, 0.5, 0.6);
        Assert.False(sensor.IsMeasuring());

        sensor.Disconnect();
    }

    [Fact]
    public async Task SignatureRunsWithTheSettingsWritten()
    {
        var (sensor, _, _) = await ConnectedSensor();
        var settings = new QuickCollectDataStatus
        {
            SampleRate = SampleRate.e5120Hz,
            EnvelopeSelectionBand = EnvelopeSelection.eBand3,
            YAxisUnit = Y_AxisUnits.Y_AXIS_IPS,
            XAxisUnit = X_AxisUnits.X_AXIS_CPM,
            YAxisDisplay = Y_AxisDisplay.DISPLAY_ABSOLUTE,
            DetectionType = DetectionType.DETECTION_PEAK,
            HighPassFilter = HighPassFilter.e10Hz
        };

        var written = new TaskCompletionSource<WriteCommandStatus>();
        sensor.WriteSettings("point-2", settings, s => written.TrySetResult(s));
        Assert.Equal(WriteCommandStatus.Success, await written.Task);

        var signature = new TaskCompletionSource<ISignatureData>();
        sensor.StartSignatureMeasurement(guid: "point-2", onCompleted: d => signature.TrySetResult(d),
            onFailed: () => signature.TrySetException(new Exception("failed")));
        var data = await signature.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(data.Configuration.SettingsEquals(settings), settings.SettingsDiffForLogging(data.Configuration));
        Assert.Equal(4096, data.LatestTimeWaveForm.TWF.Count);
        Assert.Equal(1601, data.LatestSpectrum.FFTSpectrum.Count);
        // 2.8 mm/s RMS at 24.75 Hz: a peak of 0.156 in/s near 1485 CPM.
        Assert.InRange(data.LatestSpectrum.MaxValue.Frequency, 1470, 1500);
        Assert.InRange(data.LatestSpectrum.MaxValue.Value, 0.13, 0.17);

        sensor.Disconnect();
    }

    [Fact]
    public async Task FirmwareImageIsUploadedAndTheSensorRestarts()
    {
        var (sensor, device, callback) = await ConnectedSensor();
        var image = Enumerable.Range(0, 500).Select(i => (byte)(i * 7)).ToArray();
        var statuses = new List<OtaStatus>();
        var progress = new List<double>();

        using var ota = OtaHandlerFactory.GetOtaHandlerForFile(image, sensor, null, null, null, null);
        ota.OtaProgressSubscription().Subscribe(p => { lock (progress) progress.Add(p.Progress); });
        ota.OtaStatusSubscription().Subscribe(s => { lock (statuses) statuses.Add(s); });
        await ota.StartOtaProcess(image);

        Assert.Equal(new[] { OtaStatus.OtaStatusCompleteSyncImageValidationStarted, OtaStatus.OtaStatusFinished }, statuses);
        Assert.Equal(100, progress.Last());
        await Wait.Until(() => { lock (callback.Statuses) return callback.Statuses.Last() == ConnectionStatus.Disconnected; });

        // As DeviceOtaPresenter does after 100 %: connect again to the restarted sensor.
        sensor.Connect(callback);
        Assert.True(await sensor.DeviceFullyConnectedSource.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        sensor.Disconnect();
    }

    /// <summary>
    /// Scans as FindSensorsService does (QC1 manufacturer id and service), then connects the
    /// sensor class to the result.
    /// </summary>
    private static async Task<(QuickCollectSensor, QuickCollect1Device, Callback)> ConnectedSensor()
    {
        var app = await TestApp.StartAsync();
        var adapter = new SimulatedAdapter();
        var device = new QuickCollect1Device(Guid.NewGuid());
        adapter.Add(device);
        CrossBleAdapter.Current = adapter;

        var result = await CrossBleAdapter.Current.Scan(new ScanConfig { ScanType = BleScanType.LowLatency })
            .FirstAsync(r => r.AdvertisementData.ManufacturerData is [0x0E, 0x04, ..]
                             && r.AdvertisementData.ServiceUuids.Contains(Guid.Parse(QuickCollectSensor.QC_SERVICE)))
            .Timeout(TimeSpan.FromSeconds(5));
        var sensor = new QuickCollectSensor(result.Device, app.Get<IMainThreadScheduler>(), app.Get<ILogger>(),
            app.Get<IQuickCollectWorkaroundSettings>(), result.AdvertisementData.LocalName);
        var callback = new Callback();
        sensor.Connect(callback);
        Assert.True(await sensor.DeviceFullyConnectedSource.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        return (sensor, device, callback);
    }

    private class Callback : IBluetoothSensorCallback
    {
        public List<ConnectionStatus> Statuses { get; } = new();

        public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel) { }

        public void OnConnectionStatus(IBluetoothSensor sensor, ConnectionStatus status)
        {
            lock (Statuses) Statuses.Add(status);
        }

        public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e) { }
    }
}
