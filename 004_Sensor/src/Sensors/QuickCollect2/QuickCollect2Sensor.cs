/*
 * Drives one QuickCollect 2 sensor over Bluetooth LE: it connects, finds the three characteristics
 * of the QuickCollect 2 service, turns measurement requests into a measure command and passes Data
 * Transfer notifications to the running measurement object, which calls back with finished data or
 * an error. Each connection attempt owns a CompositeDisposable held in connection, and every event
 * handler compares it with the current one so that events of an ended attempt are dropped. At most
 * one measurement runs at a time, tracked by measurement, measurementFailed and measurementTimeout
 * under the gate lock; Complete, FailMeasurement and StopMeasurement each clear these, so only the
 * first of them acts. Device events are observed on the main thread scheduler, and Notify calls
 * the registered callbacks there too. Settings written for a point are only stored here and become
 * the request of that point's next signature measurement.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Foundation;
using Plugin.BluetoothLE;
using Sensor.Services;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollect2.Parsers;
using Sensor.Sensors.QuickCollectShared;
using static Sensor.Sensors.QuickCollect.QuickCollectConstants;
using static Sensor.Sensors.QuickCollect2.Valyrian2MeasurementRequest;

namespace Sensor.Sensors.QuickCollect2;

/// <summary>
/// A QuickCollect 2 (CMDT-392) sensor. Its identity comes from the advertisement
/// (Valyrian2Identity). It talks over the QuickCollect 2 service (QuickCollect2GattMap): commands
/// go to the Command characteristic, measurement data comes as Valyrian2Packets from Data Transfer
/// (at most 240 data bytes each), and the Diagnostics characteristic holds battery percent @0 and
/// external sensor ICP status @1, notified when they change.
/// </summary>
/// <remarks>
/// The sensor keeps no settings: each measurement sends its own measure command, and settings
/// written for a point are kept here for the next signature measurement of that point.
/// </remarks>
public class QuickCollect2Sensor : IQuickCollectSensor
{
    // Valyrian2Packet identifiers on the Data Transfer characteristic.
    internal const ushort OVERALL_IDENTIFIER = 0x5001;
    /// <summary>
    /// This class never reads the identifier itself: OnData hands whole packets, header included,
    /// to the running measurement, which interprets them.
    /// </summary>
    internal const ushort SPECTRUM_IDENTIFIER = 0x5002;
    internal const ushort TWF_IDENTIFIER = 0x5003;

    // One-byte commands on the Command characteristic (the 43-byte measure command starts with 0x01).
    private const byte CMD_STOP = 0x02;
    /// <summary>
    /// CMD_STOP is written by StopMeasurement and FailMeasurement with no timeout, while these
    /// three go through SendCommand, which waits at most CommandTimeout.
    /// </summary>
    private const byte CMD_LED_OFF = 0x03;
    private const byte CMD_RESET = 0x04;
    private const byte CMD_DISABLE_INACTIVITY_TIMER = 0x05;

    /// <summary>
    /// Room for the 4-byte packet header and 240 data bytes in one notification.
    /// </summary>
    private const int REQUESTED_MTU = 247;

    /// <summary>
    /// Runs from Connect until SetUp completes DeviceFullyConnectedSource; the timer belongs to the
    /// attempt's CompositeDisposable, so ending the attempt also cancels it.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Limits the measure command write and SendCommand writes only; the stop writes have no
    /// timeout.
    /// </summary>
    private static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Added to a measurement's expected measuring and transfer time before it times out.
    /// </summary>
    private static readonly TimeSpan MeasurementMargin = TimeSpan.FromSeconds(10);

    private readonly IDevice device;
    private readonly IMainThreadScheduler scheduler;
    private readonly ILogger logger;
    /// <summary>
    /// Guards the connection and measurement fields and the callback list; callbacks and onFailed
    /// actions are invoked after the lock is released.
    /// </summary>
    private readonly object gate = new();
    private readonly List<IBluetoothSensorCallback> callbacks = new();

    // Subscriptions of the current connection (attempt); null while disconnected.
    private CompositeDisposable connection;
    /// <summary>
    /// Set once any status other than an initial Disconnected arrives for this attempt.
    /// </summary>
    private bool linkUp;
    /// <summary>
    /// Makes SetUp run once per attempt even when Connected is reported again.
    /// </summary>
    private bool setUpStarted;
    /// <summary>
    /// Set by Disconnect so the Disconnected status that follows ends the attempt without an error.
    /// </summary>
    private bool disconnectRequested;
    /// <summary>
    /// Non-null only between a finished SetUp and the end of that connection; commands, settings
    /// and measurements check it to tell whether the sensor can be used.
    /// </summary>
    private IGattCharacteristic commandCharacteristic;
    private IGattCharacteristic diagnosticsCharacteristic;
    private IGattCharacteristic dataTransferCharacteristic;

    /// <summary>
    /// The running measurement, or null; comparing against it is how late completions, failures and
    /// timeouts of an ended or replaced measurement are ignored.
    /// </summary>
    private IValyrian2Measurement measurement;
    /// <summary>
    /// The caller's onFailed of the running measurement; only FailMeasurement invokes it, never a
    /// completion or a stop.
    /// </summary>
    private Action measurementFailed;
    private IDisposable measurementTimeout;
    /// <summary>
    /// Last id handed out by NextMeasurementId; OnData keeps only packets whose byte 3 equals it.
    /// </summary>
    private byte measurementId;

    /// <summary>
    /// Null until the first Diagnostics value is read in SetUp or notified.
    /// </summary>
    private ExternalSensorICPStatus? icpStatus;
    /// <summary>
    /// Only one point's settings are kept: writing settings for another point replaces these.
    /// </summary>
    private string settingsPointId;
    private QuickCollectDataStatus settings;

    public QuickCollect2Sensor(IDevice device, IMainThreadScheduler scheduler, ILogger logger, IAdvertisementData advertisementData)
    {
        this.device = device;
        this.scheduler = scheduler;
        this.logger = logger;

        // Valyrian2Identity.Parse throws ArgumentException when advertisementData is null or its
        // manufacturer data is shorter than 19 bytes or lacks the QuickCollect 2 prefix, so no
        // sensor object is built for such a device.
        var identity = Valyrian2Identity.Parse(advertisementData?.ManufacturerData);
        Serial = identity.Serial;
        ModelNumber = identity.ModelNumber;
        Mk24CoreFirmwareRevision = identity.CoreFirmwareRevision;
        FirmwareRevision = identity.FirmwareRevision;
        // Starts from the advertised battery percent, or -1 when it is advertised as unknown;
        // OnDiagnostics later replaces it.
        BatteryLevel = identity.BatteryLevel;
    }

    public Guid ID => device.Uuid;
    public string Name => device.Name;
    public int BatteryLevel { get; private set; }
    public ConnectionStatus ConnectionStatus { get; private set; } = ConnectionStatus.Disconnected;
    /// <summary>
    /// Connect replaces a completed source, so each attempt gets its own task: true after SetUp,
    /// false when the attempt ends or ThrowAway runs. RunContinuationsAsynchronously keeps awaiting
    /// code from running inside the TrySetResult calls.
    /// </summary>
    public TaskCompletionSource<bool> DeviceFullyConnectedSource { get; private set; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string Serial { get; set; }
    public string FirmwareRevision { get; set; }
    public QuickCollectModelNumber ModelNumber { get; set; }
    /// <summary>
    /// "major.minor.patch".
    /// </summary>
    public string Mk24CoreFirmwareRevision { get; set; }
    /// <summary>
    /// False before any Diagnostics data and for every ICP status other than ConnectedOk.
    /// </summary>
    public bool IsExternalSensorUsed => icpStatus == ExternalSensorICPStatus.ConnectedOk;
    public QuickCollectMeasureStatus CurrentMeasureStatus { get; set; } = QuickCollectMeasureStatus.Disconnected;
    /// <summary>
    /// Set by DisableInactivityTimer, and only after a successful write.
    /// </summary>
    public bool ShouldKeepAlive { get; set; }
    public Action OnDisconnected { get; set; }
    public bool CompletedOtaUpdate { get; set; }

    public IDevice GetDevice() => device;

    public void SetCallback(IBluetoothSensorCallback callback)
    {
        lock (gate)
        {
            // Null and already registered callbacks are ignored, so each callback hears an event
            // once.
            if (callback != null && !callbacks.Contains(callback))
            {
                callbacks.Add(callback);
            }
        }
    }

    public void UnsetCallback(IBluetoothSensorCallback callback)
    {
        lock (gate)
        {
            callbacks.Remove(callback);
        }
    }

    #region Connection

    /// <summary>
    /// Connects, asks for a larger MTU and sets up the QuickCollect 2 service;
    /// the status then becomes Connected and DeviceFullyConnectedSource gives true.
    /// </summary>
    public void Connect(IBluetoothSensorCallback callback = null)
    {
        // Registered before the early return, so a second Connect during a running attempt still
        // adds its callback.
        SetCallback(callback);
        lock (gate)
        {
            // An attempt or connection already exists; Connect does not restart it.
            if (connection != null)
            {
                return;
            }

            // A completed source belongs to an earlier attempt; a new one lets awaiters see this
            // attempt's own result.
            if (DeviceFullyConnectedSource.Task.IsCompleted)
            {
                DeviceFullyConnectedSource = new(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            linkUp = false;
            setUpStarted = false;
            disconnectRequested = false;
            // current identifies this attempt; every handler below passes it on, so results that
            // arrive after the attempt ended or was replaced are dropped.
            var current = new CompositeDisposable();
            connection = current;
            // Observed on the scheduler, so OnDeviceStatus and EndConnection run on the main
            // thread.
            current.Add(device.WhenStatusChanged().ObserveOn(scheduler).Subscribe(status => OnDeviceStatus(current, status)));
            current.Add(device.WhenConnectionFailed().ObserveOn(scheduler).Subscribe(e =>
                EndConnection(current, Error(BluetoothDeviceErrorCode.ConnectionAttemptFailed, "Could not connect", e))));
            // If SetUp has not completed the source within ConnectTimeout, the attempt ends with a
            // Timeout error and the pending connection is cancelled.
            current.Add(Observable.Timer(ConnectTimeout, scheduler).Subscribe(_ =>
            {
                if (!DeviceFullyConnectedSource.Task.IsCompleted)
                {
                    EndConnection(current, Error(BluetoothDeviceErrorCode.Timeout, "Connecting timed out"));
                    device.CancelConnection();
                }
            }));
        }

        // Set outside the lock because SetStatus notifies callbacks; the subscriptions above are
        // made before device.Connect is called.
        SetStatus(ConnectionStatus.Connecting);
        device.Connect();
    }

    public void Disconnect()
    {
        lock (gate)
        {
            // Nothing to end when no attempt is running.
            if (connection == null)
            {
                return;
            }

            // Marks the coming Disconnected status as asked for, so EndConnection reports it
            // without an error.
            disconnectRequested = true;
        }

        // Sends CMD_STOP while the command characteristic is still known; the measurement ends
        // here without its onFailed being called.
        StopMeasurement();
        SetStatus(ConnectionStatus.Disconnecting);
        // The connection itself ends when the device reports Disconnected, through OnDeviceStatus
        // and EndConnection.
        device.CancelConnection();
    }

    /// <summary>
    /// Lets go of the sensor without ending the Bluetooth connection: stops a running measurement
    /// and drops this object's subscriptions and callbacks.
    /// </summary>
    public void ThrowAway()
    {
        // Runs before the characteristics are dropped, so the sensor still receives CMD_STOP.
        StopMeasurement();
        lock (gate)
        {
            callbacks.Clear();
            // Disposing the attempt's subscriptions also cancels its connect timer; events of this
            // attempt still in flight then find connection changed and are dropped.
            connection?.Dispose();
            connection = null;
            commandCharacteristic = diagnosticsCharacteristic = dataTransferCharacteristic = null;
        }

        // Callbacks were cleared above, so the statuses are set directly and nobody is notified.
        DeviceFullyConnectedSource.TrySetResult(false);
        ConnectionStatus = ConnectionStatus.Disconnected;
        CurrentMeasureStatus = QuickCollectMeasureStatus.Disconnected;
    }

    /// <summary>
    /// Runs on the scheduler for each status the device reports while an attempt is current.
    /// </summary>
    private void OnDeviceStatus(CompositeDisposable current, ConnectionStatus status)
    {
        lock (gate)
        {
            // A status belonging to an ended attempt is dropped.
            if (connection != current)
            {
                return;
            }

            // The first status given is the current one: a disconnected device before Connect took effect.
            if (status == ConnectionStatus.Disconnected && !linkUp)
            {
                return;
            }

            // Example: an initial Disconnected is ignored, Connecting then sets linkUp, and a
            // later Disconnected ends the attempt.
            linkUp = true;
            if (status == ConnectionStatus.Connected)
            {
                // A repeated Connected would otherwise start a second SetUp and add duplicate
                // notification subscriptions.
                if (setUpStarted)
                {
                    return;
                }

                setUpStarted = true;
            }
        }

        switch (status)
        {
            case ConnectionStatus.Connected:
                // Not awaited; SetUp handles its own errors by ending the attempt.
                _ = SetUp(current);
                break;
            case ConnectionStatus.Disconnected:
                // Disconnected after a full connection, or after Disconnect, is a normal end;
                // earlier, it is reported as a failed attempt.
                var fullyConnected = DeviceFullyConnectedSource.Task.IsCompleted;
                EndConnection(current, fullyConnected || disconnectRequested
                    ? null
                    : Error(BluetoothDeviceErrorCode.ConnectionAttemptFailed, "Disconnected while connecting"));
                break;
        }
    }

    /// <summary>
    /// Asks for the MTU, finds the service and its three characteristics, subscribes to
    /// notifications and reads Diagnostics once; any failure ends the attempt and cancels the
    /// connection.
    /// </summary>
    private async Task SetUp(CompositeDisposable current)
    {
        IGattCharacteristic command, diagnostics, dataTransfer;
        try
        {
            // 247 leaves 244 bytes per notification after the 3-byte ATT opcode and handle: the
            // 4-byte packet header plus 240 data bytes.
            await device.RequestMtu(REQUESTED_MTU);
            var service = await device.GetKnownService(QuickCollect2GattMap.QuickCollect2Service);
            var characteristics = await service.GetKnownCharacteristics(
                QuickCollect2GattMap.DiagnosticsCharacteristic,
                QuickCollect2GattMap.CommandCharacteristic,
                QuickCollect2GattMap.DataTransferCharacteristic).ToList();
            // Single throws when a characteristic is missing or found twice, and the catch below
            // turns that into a failed attempt.
            diagnostics = characteristics.Single(c => c.Uuid == QuickCollect2GattMap.DiagnosticsCharacteristic);
            command = characteristics.Single(c => c.Uuid == QuickCollect2GattMap.CommandCharacteristic);
            dataTransfer = characteristics.Single(c => c.Uuid == QuickCollect2GattMap.DataTransferCharacteristic);

            // The subscriptions join this attempt's CompositeDisposable, so EndConnection and
            // ThrowAway stop them.
            current.Add(dataTransfer.WhenNotificationReceived().ObserveOn(scheduler).Subscribe(r => OnData(r.Data)));
            current.Add(diagnostics.WhenNotificationReceived().ObserveOn(scheduler).Subscribe(r => OnDiagnostics(r.Data)));
            await dataTransfer.EnableNotifications();
            await diagnostics.EnableNotifications();
            // Reads the current battery and ICP status, since notifications arrive only when these
            // change.
            OnDiagnostics((await diagnostics.Read()).Data);
        }
        catch (Exception e)
        {
            EndConnection(current, Error(BluetoothDeviceErrorCode.ConnectionAttemptFailed, "Setting up the QuickCollect 2 service failed", e));
            device.CancelConnection();
            return;
        }

        // The attempt may have ended during the awaits; then its characteristics are not kept and
        // the status stays as EndConnection left it.
        lock (gate)
        {
            if (connection != current)
            {
                return;
            }

            commandCharacteristic = command;
            diagnosticsCharacteristic = diagnostics;
            dataTransferCharacteristic = dataTransfer;
        }

        logger.Debug($"QuickCollect 2 {Serial} connected, MTU {device.MtuSize}");
        // Leaves Disconnected here, which lets SetMeasureStatus change the measure status again.
        CurrentMeasureStatus = QuickCollectMeasureStatus.Idle;
        SetStatus(ConnectionStatus.Connected);
        DeviceFullyConnectedSource.TrySetResult(true);
    }

    /// <summary>
    /// Ends the connection (attempt): drops its subscriptions, fails a running measurement and reports
    /// the status and the error, if any.
    /// </summary>
    private void EndConnection(CompositeDisposable current, BluetoothDeviceException error)
    {
        bool wasConnected;
        lock (gate)
        {
            if (connection != current)
            {
                return;
            }

            // True only if this attempt reached SetUp's TrySetResult(true), so OnDisconnected
            // fires only after a full connection.
            wasConnected = DeviceFullyConnectedSource.Task.IsCompletedSuccessfully && DeviceFullyConnectedSource.Task.Result;
            // Disposing stops this attempt's notifications and its connect timer.
            connection.Dispose();
            connection = null;
            commandCharacteristic = diagnosticsCharacteristic = dataTransferCharacteristic = null;
        }

        DeviceFullyConnectedSource.TrySetResult(false);
        // Set before FailMeasurement, so its SetMeasureStatus(Idle) leaves the status at
        // Disconnected.
        CurrentMeasureStatus = QuickCollectMeasureStatus.Disconnected;
        // FailMeasurement does nothing when no measurement runs; otherwise onFailed runs and
        // callbacks get a DisconnectError. Its CMD_STOP write is skipped because the
        // characteristics were cleared above.
        FailMeasurement(measurement, new Valyrian2Exception
        {
            Exception = new Exception("Disconnected during the measurement"),
            BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.DisconnectError
        });
        SetStatus(ConnectionStatus.Disconnected);
        if (wasConnected)
        {
            OnDisconnected?.Invoke();
        }

        // Only attempts that failed or timed out carry an error; a normal disconnect reports no
        // exception.
        if (error != null)
        {
            logger.Warn(error.InnerException ?? error, error.Message);
            Notify(c => c.OnException(this, error));
        }
    }

    private void SetStatus(ConnectionStatus status)
    {
        // Notifies only on a real change, so a repeated status reaches the callbacks once.
        if (ConnectionStatus == status)
        {
            return;
        }

        ConnectionStatus = status;
        Notify(c => c.OnConnectionStatus(this, status));
    }

    private void OnDiagnostics(byte[] data)
    {
        // Byte 0 is the battery percent and byte 1 the ICP status; shorter data is ignored.
        if (data is not { Length: >= 2 })
        {
            return;
        }

        // Only the low three bits hold the status, e.g. 0x0A & 0x07 gives 2.
        icpStatus = (ExternalSensorICPStatus)(data[1] & 0x07);
        // Callbacks hear only of a changed battery level; the ICP status is stored without a
        // notification.
        if (BatteryLevel != data[0])
        {
            BatteryLevel = data[0];
            Notify(c => c.OnBatteryLevel(this, data[0]));
        }
    }

    #endregion

    #region Measurements

    public bool IsMeasuring() => measurement != null;

    /// <summary>
    /// Velocity (RMS) and envelope 3 (true peak to peak) spectra of 400 lines up to 1000 Hz, with
    /// their overalls and the temperature.
    /// </summary>
    public void StartAllInOneMeasurement(string guid, Action<QuickCollectFFTData> onCompleted, Action<int> onProgress = null, Action onFailed = null)
    {
        // Both requests share one id, so OnData hands packets of either request to this
        // measurement.
        var id = NextMeasurementId();
        var velocity = new Valyrian2MeasurementRequest(id, Valyrian2MeasurementRequestType.Velocity, true, Valyrian2ViewSignal.Spectrum,
            Valyrian2FMax._1000, Valyrian2NumberOfLines._400, Valyrian2HighPassFilter._10, Valyrian2Window.Hanning, Valyrian2DetectionType.RMS);
        var envelope = new Valyrian2MeasurementRequest(id, Valyrian2MeasurementRequestType.Envelope3, true, Valyrian2ViewSignal.Spectrum,
            Valyrian2FMax._1000, Valyrian2NumberOfLines._400, Valyrian2HighPassFilter._0, Valyrian2Window.Hanning, Valyrian2DetectionType.TruePeakToPeak);
        // The completion callback takes index 0 as velocity and index 1 as envelope, in the order
        // of this list.
        var requests = new List<Valyrian2MeasurementRequest> { velocity, envelope };

        // Declared first so the lambdas below can refer to the object they belong to.
        Valyrian2VibrationMeasurement allInOne = null;
        allInOne = new Valyrian2VibrationMeasurement(requests, measurements =>
        {
            // A measurement that was stopped, failed or replaced in the meantime delivers nothing.
            if (!Complete(allInOne))
            {
                return;
            }

            var velocityData = measurements[0];
            var envelopeData = measurements[1];
            // QuickCollectFFTData takes the envelope overall first and the velocity overall
            // second; the temperature comes from the velocity measurement.
            onCompleted(new QuickCollectFFTData(envelopeData.OverallValue, velocityData.OverallValue, velocityData.Temperature,
                ToSpectrum(velocityData, velocity), ToSpectrum(envelopeData, envelope), false));
        }, onProgress, e => FailMeasurement(allInOne, e), logger);

        // Not continuous, so it fails once its expected time plus MeasurementMargin has passed.
        StartMeasurement(allInOne, requests, false, onFailed);
    }

    /// <summary>
    /// Spectrum and time waveform with the settings last written for this point (WriteSettings).
    /// </summary>
    public void StartSignatureMeasurement(string guid, Action<ISignatureData> onCompleted, Action<int> onProgress = null, Action onFailed = null)
    {
        // Settings apply only to the point they were written for; any other guid fails right away,
        // calling onFailed without an OnException callback.
        var configuration = settingsPointId == guid ? settings : null;
        if (configuration == null)
        {
            logger.Warn($"No settings written for point {guid}");
            onFailed?.Invoke();
            return;
        }

        // A new id on every call, so packets of an earlier measurement of this point are ignored.
        var request = ToRequest(configuration, NextMeasurementId());
        var requests = new List<Valyrian2MeasurementRequest> { request };

        Valyrian2VibrationMeasurement signature = null;
        signature = new Valyrian2VibrationMeasurement(requests, measurements =>
        {
            if (!Complete(signature))
            {
                return;
            }

            // Configuration is the stored settings object itself, and the spectrum resolution
            // follows from the request, e.g. 1000 Hz over 1600 lines gives 0.625 Hz.
            onCompleted(new QuickCollect2SignatureData
            {
                Configuration = configuration,
                OverallValue = measurements[0].OverallValue,
                LatestSpectrum = ToSpectrum(measurements[0], request),
                LatestTimeWaveForm = new QCTimeWaveForm { TWF = measurements[0].TWFValues }
            });
        }, onProgress, e => FailMeasurement(signature, e), logger);

        StartMeasurement(signature, requests, false, onFailed);
    }

    /// <summary>
    /// Velocity RMS and envelope 3 true peak to peak overalls, measured in a loop until
    /// StopOverallMeasurement.
    /// </summary>
    public void StartOverallMeasurement(Action<QuickCollectOverallData> onData)
    {
        // Both requests ask for overall values only; their shared id routes the packets of both to
        // the live reading.
        var id = NextMeasurementId();
        var requests = new List<Valyrian2MeasurementRequest>
        {
            new(id, Valyrian2MeasurementRequestType.Velocity, true, Valyrian2ViewSignal.Overall,
                Valyrian2FMax._1000, Valyrian2NumberOfLines._400, Valyrian2HighPassFilter._10, Valyrian2Window.Hanning, Valyrian2DetectionType.RMS),
            new(id, Valyrian2MeasurementRequestType.Envelope3, true, Valyrian2ViewSignal.Overall,
                Valyrian2FMax._1000, Valyrian2NumberOfLines._400, Valyrian2HighPassFilter._0, Valyrian2Window.Hanning, Valyrian2DetectionType.TruePeakToPeak)
        };

        Valyrian2LiveReadingMeasurement live = null;
        // No Complete call here; the reading ends only through StopOverallMeasurement,
        // StopDataCapture, a new measurement or FailMeasurement.
        live = new Valyrian2LiveReadingMeasurement(requests, onData, e => FailMeasurement(live, e), logger);
        // Continuous, so no timeout is armed, and no onFailed is given: a failure reaches callers
        // only through OnException.
        StartMeasurement(live, requests, true, null);
    }

    public void StopOverallMeasurement() => StopMeasurement();

    public void StopDataCapture() => StopMeasurement();

    /// <summary>
    /// Wraps 255 to 1 and otherwise counts up, e.g. 3 gives 4, so ids cycle through 1 to 255.
    /// </summary>
    private byte NextMeasurementId()
    {
        lock (gate)
        {
            // 0 is the id of unused slots.
            measurementId = (byte)(measurementId == byte.MaxValue ? 1 : measurementId + 1);
            return measurementId;
        }
    }

    /// <summary>
    /// Replaces any running measurement, records the new one and arms its timeout under the lock,
    /// then writes the measure command; a missing characteristic or failed write ends it through
    /// FailMeasurement.
    /// </summary>
    private void StartMeasurement(IValyrian2Measurement next, IList<Valyrian2MeasurementRequest> requests, bool continuous, Action onFailed)
    {
        // The previous measurement ends without CMD_STOP; the new measure command is written right
        // after.
        StopMeasurement(false);
        IGattCharacteristic command;
        lock (gate)
        {
            command = commandCharacteristic;
            measurement = next;
            measurementFailed = onFailed;
            SetMeasureStatus(QuickCollectMeasureStatus.Measuring);
            if (!continuous)
            {
                // The sum of each request's measuring and transfer seconds plus 10 s, e.g. two
                // requests taking 3 s and 2 s each give 20 s.
                var expected = TimeSpan.FromSeconds(requests.Sum(r => r.DurationMeasurement() + r.DurationDataTransfer())) + MeasurementMargin;
                // The timer is bound to this measurement object; if another one is running by
                // then, FailMeasurement ignores it.
                measurementTimeout = Observable.Timer(expected, scheduler).Subscribe(_ => FailMeasurement(next, new Valyrian2Exception
                {
                    Exception = new TimeoutException("The measurement did not complete in time"),
                    BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.Timeout
                }));
            }
        }

        // Not connected: the measurement fails at once, calling onFailed and reporting a
        // DisconnectError.
        if (command == null)
        {
            FailMeasurement(next, new Valyrian2Exception
            {
                Exception = new Exception("Not connected"),
                BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.DisconnectError
            });
            return;
        }

        // Any write error, including no answer within CommandTimeout, is reported as
        // CommandResponseTimeout.
        command.Write(ToSensorMeasureCommand(requests, continuous)).Timeout(CommandTimeout).Subscribe(_ => { }, e =>
            FailMeasurement(next, new Valyrian2Exception
            {
                Exception = e,
                BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.CommandResponseTimeout
            }));
    }

    /// <summary>
    /// Ends the running measurement, if any, and tells the sensor to stop measuring.
    /// </summary>
    private void StopMeasurement(bool sendStop = true)
    {
        IGattCharacteristic command;
        lock (gate)
        {
            // With no running measurement, no CMD_STOP is sent either.
            if (measurement == null)
            {
                return;
            }

            measurement.SetCompleted();
            measurement = null;
            measurementFailed = null;
            measurementTimeout?.Dispose();
            SetMeasureStatus(QuickCollectMeasureStatus.Idle);
            command = commandCharacteristic;
        }

        if (sendStop)
        {
            // A failed stop is only logged; the measurement has already ended here.
            command?.Write([CMD_STOP]).Subscribe(_ => { }, e => logger.Warn(e, "Stopping the measurement failed"));
        }
    }

    /// <summary>
    /// True when the given measurement was the running one, which it then no longer is.
    /// </summary>
    private bool Complete(IValyrian2Measurement finished)
    {
        lock (gate)
        {
            // A stopped, failed or replaced measurement finishing late is refused, so its result
            // is not delivered.
            if (measurement != finished)
            {
                return false;
            }

            // Unlike StopMeasurement and FailMeasurement, this neither sends CMD_STOP nor calls
            // SetCompleted.
            measurement = null;
            measurementFailed = null;
            measurementTimeout?.Dispose();
            SetMeasureStatus(QuickCollectMeasureStatus.Idle);
            return true;
        }
    }

    private void FailMeasurement(IValyrian2Measurement failed, Valyrian2Exception e)
    {
        Action onFailed;
        IGattCharacteristic command;
        lock (gate)
        {
            // Only the running measurement can fail, and only once; a measurement already
            // completed, stopped or failed is ignored.
            if (failed == null || measurement != failed)
            {
                return;
            }

            onFailed = measurementFailed;
            command = commandCharacteristic;
            failed.SetCompleted();
            measurement = null;
            measurementFailed = null;
            measurementTimeout?.Dispose();
            SetMeasureStatus(QuickCollectMeasureStatus.Idle);
        }

        // Tells the sensor to stop; errors of this write are ignored.
        command?.Write([CMD_STOP]).Subscribe(_ => { }, _ => { });
        var error = Error(e.BluetoothDeviceErrorCode, "QuickCollect 2 measurement failed", e.Exception);
        logger.Warn(e.Exception, error.Message);
        // The caller's onFailed runs first; OnException follows later, when Notify's scheduled
        // work runs on the main thread.
        onFailed?.Invoke();
        Notify(c => c.OnException(this, error));
    }

    /// <summary>
    /// Idle and Measuring only while connected.
    /// </summary>
    private void SetMeasureStatus(QuickCollectMeasureStatus status)
    {
        // Disconnected changes only through EndConnection, ThrowAway and SetUp, which set the
        // property directly.
        if (CurrentMeasureStatus != QuickCollectMeasureStatus.Disconnected)
        {
            CurrentMeasureStatus = status;
        }
    }

    /// <summary>
    /// Runs on the scheduler for each Data Transfer notification.
    /// </summary>
    private void OnData(byte[] data)
    {
        IValyrian2Measurement current;
        lock (gate)
        {
            current = measurement;
        }

        // Packets of an earlier, stopped measurement still on their way are left out.
        if (current == null || data is not { Length: >= 4 } || data[3] != measurementId)
        {
            return;
        }

        current.HandlePacket(data);
    }

    private static QuickCollectFFTSpectrum ToSpectrum(QuickCollect2Measurement measurement, Valyrian2MeasurementRequest request)
    {
        var max = measurement.FFTValues.MaxBy(v => v.YAxisValue);
        // The resolution is FMax over the number of lines, e.g. 1000 / 400 = 2.5 Hz for the
        // all-in-one spectra.
        return new QuickCollectFFTSpectrum(
            measurement.FFTValues,
            (double)request.FMax.AsInt() / request.NumberOfLines.AsInt(),
            new MaxValuePair(max.XAxisValue, max.YAxisValue),
            request.DetectionType switch
            {
                Valyrian2DetectionType.RMS => "RMS",
                Valyrian2DetectionType.Peak => "PK",
                _ => "PK-PK"
            },
            Valyrian2VibrationMeasurement.SpectrumScale(request.DetectionType));
    }

    /// <summary>
    /// The measure request for a point's settings: the Y unit (and envelope band) gives the type,
    /// the sample rate the FMax (rate / 2.56), the sample amount the lines (amount / 2.56).
    /// Throws ArgumentOutOfRangeException for settings the sensor cannot measure.
    /// </summary>
    private static Valyrian2MeasurementRequest ToRequest(QuickCollectDataStatus status, byte id) =>
        new(id,
            status.YAxisUnit switch
            {
                Y_AxisUnits.Y_AXIS_G => Valyrian2MeasurementRequestType.Acceleration,
                Y_AxisUnits.Y_AXIS_IPS => Valyrian2MeasurementRequestType.Velocity,
                Y_AxisUnits.Y_AXIS_GSE when status.EnvelopeSelectionBand == EnvelopeSelection.eBand2 => Valyrian2MeasurementRequestType.Envelope2,
                Y_AxisUnits.Y_AXIS_GSE => Valyrian2MeasurementRequestType.Envelope3,
                _ => throw new ArgumentOutOfRangeException(nameof(status.YAxisUnit), status.YAxisUnit, null)
            },
            true,
            Valyrian2ViewSignal.SpectrumAndTwf,
            status.SampleRate switch
            {
                SampleRate.e2560Hz => Valyrian2FMax._1000,
                SampleRate.e5120Hz => Valyrian2FMax._2000,
                _ => throw new ArgumentOutOfRangeException(nameof(status.SampleRate), status.SampleRate, null)
            },
            status.SampleAmount switch
            {
                SampleAmount.e4096 => Valyrian2NumberOfLines._1600,
                _ => throw new ArgumentOutOfRangeException(nameof(status.SampleAmount), status.SampleAmount, null)
            },
            status.HighPassFilter switch
            {
                HighPassFilter.eOFF => Valyrian2HighPassFilter._0,
                HighPassFilter.e2Hz => Valyrian2HighPassFilter._2,
                HighPassFilter.e10Hz => Valyrian2HighPassFilter._10,
                _ => throw new ArgumentOutOfRangeException(nameof(status.HighPassFilter), status.HighPassFilter, null)
            },
            status.WindowType == WindowType.WINDOW_HANNING ? Valyrian2Window.Hanning : Valyrian2Window.None,
            status.DetectionType switch
            {
                DetectionType.DETECTION_RMS => Valyrian2DetectionType.RMS,
                DetectionType.DETECTION_PEAK => Valyrian2DetectionType.Peak,
                _ => Valyrian2DetectionType.TruePeakToPeak
            });

    #endregion

    #region Commands

    /// <summary>
    /// Keeps the settings for the point's next signature measurement; Failed when not connected or
    /// when the sensor cannot measure them.
    /// </summary>
    public void WriteSettings(string pointId, QuickCollectDataStatus settings, Action<WriteCommandStatus> onStatus)
    {
        try
        {
            // Called with id 0 only as a check that the sensor can measure these settings; the
            // request is discarded.
            ToRequest(settings, 0);
        }
        catch (ArgumentOutOfRangeException e)
        {
            logger.Warn(e, "QuickCollect 2 cannot measure with these settings");
            onStatus(WriteCommandStatus.Failed);
            return;
        }

        // Settings are stored only while connected.
        if (commandCharacteristic == null)
        {
            onStatus(WriteCommandStatus.Failed);
            return;
        }

        // Replaces the settings of any other point.
        settingsPointId = pointId;
        this.settings = settings;
        onStatus(WriteCommandStatus.Success);
    }

    public void TurnOffLED(Action<WriteCommandStatus> action) => SendCommand(CMD_LED_OFF, action);

    public void Reset() => SendCommand(CMD_RESET, null);

    /// <summary>
    /// ShouldKeepAlive is set only when the sensor accepted the command.
    /// </summary>
    public void DisableInactivityTimer() => SendCommand(CMD_DISABLE_INACTIVITY_TIMER, status =>
    {
        if (status == WriteCommandStatus.Success)
        {
            ShouldKeepAlive = true;
        }
    });

    /// <summary>
    /// onStatus gets Success, Failed (not connected, or the write failed) or DidNotRespond (no
    /// answer within CommandTimeout).
    /// </summary>
    private void SendCommand(byte command, Action<WriteCommandStatus> onStatus)
    {
        // Read once, so the null check and the write use the same characteristic.
        var characteristic = commandCharacteristic;
        if (characteristic == null)
        {
            onStatus?.Invoke(WriteCommandStatus.Failed);
            return;
        }

        characteristic.Write([command]).Timeout(CommandTimeout).Subscribe(
            _ => onStatus?.Invoke(WriteCommandStatus.Success),
            e =>
            {
                logger.Warn(e, $"QuickCollect 2 command {command} failed");
                // A TimeoutException from the Rx Timeout operator gives DidNotRespond; any other
                // error gives Failed.
                onStatus?.Invoke(e is TimeoutException ? WriteCommandStatus.DidNotRespond : WriteCommandStatus.Failed);
            });
    }

    public QuickCollectConstants.ExternalSensorICPStatus? GetExternalSensorICPStatus() => icpStatus;

    /// <summary>
    /// QuickCollect 2 firmware is not read or updated here (the app hands updates to another app).
    /// </summary>
    public void GetFirmwareDiagnostics(Action<QuickCollectDiagnosticData> onData) =>
        throw new NotSupportedException("QuickCollect 2 gives no QuickCollect diagnostics");

    /// <summary>
    /// Only characteristics found by SetUp of the current connection; the list is empty while
    /// disconnected.
    /// </summary>
    public List<IGattCharacteristic> GetAllCharacteristics()
    {
        lock (gate)
        {
            return new[] { diagnosticsCharacteristic, commandCharacteristic, dataTransferCharacteristic }
                .Where(c => c != null).ToList();
        }
    }

    #endregion

    /// <summary>
    /// Verbose adds the values that change during a connection; Error always asks for the verbose
    /// list.
    /// </summary>
    public List<(string, string)> GetSensorParametersForLog(bool verbose)
    {
        var parameters = new List<(string, string)>
        {
            ("connectedDevice.serial", Serial),
            ("connectedDevice.model", ModelNumber.ToString()),
            ("connectedDevice.firmware", FirmwareRevision),
            ("connectedDevice.coreFirmware", Mk24CoreFirmwareRevision),
            ("connectedDevice.battery", BatteryLevel.ToString())
        };
        if (verbose)
        {
            parameters.Add(("connectedDevice.connectionStatus", ConnectionStatus.ToString()));
            parameters.Add(("connectedDevice.mtu", device.MtuSize.ToString()));
            parameters.Add(("connectedDevice.icpStatus", icpStatus?.ToString() ?? ""));
            parameters.Add(("connectedDevice.measuring", IsMeasuring().ToString()));
        }

        return parameters;
    }

    private BluetoothDeviceException Error(BluetoothDeviceErrorCode code, string message, Exception inner = null) =>
        new(code, message, inner) { SensorLogParameters = GetSensorParametersForLog(true) };

    /// <summary>
    /// Calls the callbacks on the main thread.
    /// </summary>
    private void Notify(Action<IBluetoothSensorCallback> action)
    {
        IBluetoothSensorCallback[] current;
        lock (gate)
        {
            // Copied under the lock, so callbacks added or removed in the meantime do not change
            // this round.
            current = callbacks.ToArray();
        }

        // Scheduled rather than called, so callback code runs on the main thread and not within
        // the calling method.
        scheduler.Schedule(() =>
        {
            foreach (var callback in current)
            {
                action(callback);
            }
        });
    }
}
