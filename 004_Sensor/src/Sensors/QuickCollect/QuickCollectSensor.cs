/*
 * Drives a QuickCollect sensor over Bluetooth LE: device status events start a setup that runs
 * once per connection. The setup finds three services, reads the device information and battery,
 * subscribes to five notifying characteristics and then completes DeviceFullyConnectedSource.
 * After that, status, overall, data and response notifications feed handlers that pass results to
 * caller callbacks through the main-thread scheduler. At most one capture runs at a time: a start
 * command, a status saying the data is ready, a read command, then data chunks into a parser,
 * guarded by a timeout restarted at each step. Queued writes pass one at a time through a
 * semaphore, and state shared with notification and timer threads is guarded by one lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using Plugin.BluetoothLE;
using Sensor.Sensors.QuickCollect.Parsers;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;

namespace Sensor.Sensors.QuickCollect;

/// <summary>
/// A QuickCollect 1 sensor (CMDT-390/391) over Bluetooth LE. Commands are written one at a time
/// (with a pause between writes in slow BLE mode); results and callbacks reach the caller on the
/// main-thread scheduler.
/// </summary>
/// <remarks>
/// Protocol (all values little-endian): the advertised QuickCollect service holds the
/// characteristics below. Opcodes are written to COMMAND_CHAR; capture progress is told by status
/// notifications (see QuickCollectDataStatusParser), after which READ_* sends the capture on
/// DATA_CHAR in 20-byte chunks (all-in-one: QuickCollect3In1DataParser, whose first chunk carries
/// the flag byte of an overall packet at 12; signature: QuickCollectSignatureDataParser). Writing
/// the 8-byte status layout to STATUS_CHAR sets the settings (bytes 0 and 2 are the device's own).
/// </remarks>
public class QuickCollectSensor : IQuickCollectSensor
{
    /// <summary>
    /// The service SetUp looks up first; if it is missing, setup throws, reports the failure and
    /// cancels the connection.
    /// </summary>
    public const string QC_SERVICE = "3B573694-2F4C-4CE8-ABCE-49A4B318D36E";
    /// <summary>Write: an opcode below, then its arguments.</summary>
    public const string COMMAND_CHAR = "3B573695-2F4C-4CE8-ABCE-49A4B318D36E";
    /// <summary>Read, write (settings), notify: the 8-byte data status.</summary>
    public const string STATUS_CHAR = "3B573696-2F4C-4CE8-ABCE-49A4B318D36E";
    /// <summary>Notify: 13-byte overall packets while the overall stream runs.</summary>
    public const string OVERALL_CHAR = "3B573697-2F4C-4CE8-ABCE-49A4B318D36E";
    /// <summary>Notify: the chunks of a capture transfer.</summary>
    public const string DATA_CHAR = "3B573698-2F4C-4CE8-ABCE-49A4B318D36E";
    /// <summary>Notify: 20-byte control responses (0x4F diagnostic pages 0 to 3).</summary>
    public const string RESPONSE_CHAR = "3B573699-2F4C-4CE8-ABCE-49A4B318D36E";
    /// <summary>Write, notify: OTA control (see QuickCollectOta).</summary>
    public const string OTA_CONTROL_CHAR = "3B57369A-2F4C-4CE8-ABCE-49A4B318D36E";
    /// <summary>Write without response: OTA image chunks.</summary>
    public const string OTA_DATA_CHAR = "3B57369B-2F4C-4CE8-ABCE-49A4B318D36E";

    /// <summary>
    /// Opcodes go as the first byte written to COMMAND_CHAR; failure messages print that byte in
    /// hex, e.g. 0x30 shows as "30".
    /// </summary>
    public const byte CMD_START_OVERALL = 0x01;
    public const byte CMD_STOP_OVERALL = 0x02;
    /// <summary>
    /// Each start opcode begins a capture; its read counterpart is sent by OnStatus once the status
    /// says the data is ready, never by the caller.
    /// </summary>
    public const byte CMD_START_ALL_IN_ONE = 0x10;
    public const byte CMD_READ_ALL_IN_ONE = 0x11;
    public const byte CMD_START_SIGNATURE = 0x12;
    public const byte CMD_READ_SIGNATURE = 0x13;
    public const byte CMD_LED_OFF = 0x20;
    public const byte CMD_DIAGNOSTICS = 0x30;
    /// <summary>The sensor restarts, which ends the connection.</summary>
    public const byte CMD_RESET = 0x40;
    /// <summary>One argument byte: minutes of inactivity before the sensor switches off, 0 = never.</summary>
    public const byte CMD_INACTIVITY_TIMER = 0x50;

    /// <summary>
    /// Covers connect plus setup: the timer is disposed only when setup ends, the connection fails,
    /// or Disconnect or ThrowAway runs, so a slow setup counts against it too.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Applied separately to each service lookup, discovery, read, write and notification enable,
    /// and as the wait for the diagnostics answer during setup.
    /// </summary>
    private static readonly TimeSpan GattTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// An idle limit, not a total length: RestartCaptureTimeout resets it at start, when the data
    /// is ready and on every data chunk.
    /// </summary>
    private static readonly TimeSpan CaptureTimeout = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Minimum gap from the end of one write to the start of the next in slow BLE mode; a write 100
    /// ms after the last one waits another 150 ms.
    /// </summary>
    private static readonly TimeSpan SlowBleWriteInterval = TimeSpan.FromMilliseconds(250);

    private readonly IDevice device;
    private readonly IMainThreadScheduler scheduler;
    private readonly ILogger logger;
    private readonly IQuickCollectWorkaroundSettings workaroundSettings;
    private readonly string localName;
    /// <summary>
    /// Guards the connection flags, capture, overallAction, the characteristic fields and
    /// diagnosticsActions, which notification threads, timers and callers all touch; callbacks are
    /// scheduled outside it.
    /// </summary>
    private readonly object sync = new();
    /// <summary>
    /// A single permit, so queued writes run strictly one after another; unqueued writes bypass it.
    /// </summary>
    private readonly SemaphoreSlim writeQueue = new(1, 1);
    /// <summary>
    /// Status and connection-failure subscriptions for the instance's whole life; only ThrowAway
    /// disposes them.
    /// </summary>
    private readonly CompositeDisposable deviceSubscriptions = new();
    /// <summary>
    /// Notification subscriptions of the current connection, replaced on each disconnect, because a
    /// disposed CompositeDisposable disposes anything added to it later at once.
    /// </summary>
    private CompositeDisposable connectionSubscriptions = new();
    private IDisposable connectTimeout;
    private IBluetoothSensorCallback callback;
    /// <summary>
    /// Last status seen, used to drop repeated status events so each change, a disconnect above
    /// all, is handled once.
    /// </summary>
    private ConnectionStatus lastStatus;
    /// <summary>
    /// Set by Connect and cleared by Disconnect, failures and timeouts; a Connected status starts
    /// setup only while it is set.
    /// </summary>
    private bool connectRequested;
    /// <summary>
    /// isSetUp marks a finished setup and is cleared on disconnect; isSettingUp marks a running
    /// SetUp so that Connect and OnDeviceStatus cannot start a second one.
    /// </summary>
    private bool isSetUp;
    private bool isSettingUp;
    /// <summary>
    /// Written in the finally of every write, whether it succeeded or not, for the slow BLE
    /// spacing.
    /// </summary>
    private DateTime lastWrite;
    /// <summary>
    /// Replaced as a whole after setup; GetAllCharacteristics hands out a copy.
    /// </summary>
    private List<IGattCharacteristic> characteristics = [];
    private IGattCharacteristic commandChar;
    private IGattCharacteristic statusChar;
    /// <summary>
    /// Last parsed status from any read or notification; IsExternalSensorUsed and the ICP status
    /// come from it.
    /// </summary>
    private QuickCollectDataStatus dataStatus;
    private Action<QuickCollectOverallData> overallAction;
    /// <summary>
    /// The single running capture or null; EndCapture compares it by reference, so late events of a
    /// dropped capture are ignored.
    /// </summary>
    private Capture capture;
    /// <summary>
    /// Waiters for the next diagnostics result; one complete result invokes and clears all of them.
    /// </summary>
    private readonly List<Action<QuickCollectDiagnosticData>> diagnosticsActions = [];

    public QuickCollectSensor(IDevice device, IMainThreadScheduler scheduler, ILogger logger,
        IQuickCollectWorkaroundSettings workaroundSettings, string localName)
    {
        this.device = device;
        this.scheduler = scheduler;
        this.logger = logger;
        this.workaroundSettings = workaroundSettings;
        this.localName = localName;
        // Taken at construction so that a first status event equal to it is ignored by
        // OnDeviceStatus.
        lastStatus = device.Status;
        deviceSubscriptions.Add(device.WhenStatusChanged().Subscribe(OnDeviceStatus));
        deviceSubscriptions.Add(device.WhenConnectionFailed().Subscribe(OnConnectionFailed));
    }

    public Guid ID => device.Uuid;
    /// <summary>
    /// localName is used unless it is null or empty.
    /// </summary>
    public string Name => string.IsNullOrEmpty(localName) ? device.Name : localName;
    /// <summary>
    /// -1 until the first battery read or notification.
    /// </summary>
    public int BatteryLevel { get; private set; } = -1;
    public ConnectionStatus ConnectionStatus => device.Status;
    /// <summary>
    /// Completed with true by a finished setup, and with false by a failure, timeout or disconnect;
    /// Connect replaces it only when it has completed and setup is not done, so waiters of a
    /// running setup keep the same task.
    /// </summary>
    public TaskCompletionSource<bool> DeviceFullyConnectedSource { get; private set; } = NewConnectedSource();
    public string Serial { get; set; }
    public string FirmwareRevision { get; set; }
    public QuickCollectModelNumber ModelNumber { get; set; }
    /// <summary>The MK24 core's revision from diagnostics page 0, as an integer string.</summary>
    public string Mk24CoreFirmwareRevision { get; set; }
    /// <summary>
    /// False until a status has been read.
    /// </summary>
    public bool IsExternalSensorUsed => dataStatus?.IsExternalSensorUsed ?? false;
    public QuickCollectConstants.QuickCollectMeasureStatus CurrentMeasureStatus { get; set; }
    public bool ShouldKeepAlive { get; set; }
    public Action OnDisconnected { get; set; }
    public bool CompletedOtaUpdate { get; set; }

    public IDevice GetDevice() => device;

    public List<IGattCharacteristic> GetAllCharacteristics() => characteristics.ToList();

    #region connection

    public void Connect(IBluetoothSensorCallback callback = null)
    {
        // A null callback keeps the one already set.
        if (callback != null)
        {
            SetCallback(callback);
        }

        bool setUpNow;
        lock (sync)
        {
            connectRequested = true;
            // A completed task from a connection that is no longer set up would answer new waiters
            // at once with a stale result, so it is replaced.
            if (DeviceFullyConnectedSource.Task.IsCompleted && !isSetUp)
            {
                DeviceFullyConnectedSource = NewConnectedSource();
            }
            // Decided under the lock so that this call and a concurrent status event cannot both
            // start setup.
            setUpNow = device.IsConnected() && BeginSetUp();
        }

        // When already connected, either setup starts now, or one is already done or running and
        // only a Connected status is reported.
        if (device.IsConnected())
        {
            if (setUpNow)
            {
                _ = SetUp();
            }
            else
            {
                Report(cb => cb.OnConnectionStatus(this, ConnectionStatus.Connected));
            }
            return;
        }

        // An earlier timer is dropped so that only the latest attempt can time out.
        connectTimeout?.Dispose();
        connectTimeout = Observable.Timer(ConnectTimeout).Subscribe(_ => OnConnectTimeout());
        // Setup itself starts from OnDeviceStatus when the Connected status arrives.
        device.Connect(new ConnectionConfig { AutoConnect = false });
    }

    public void Disconnect()
    {
        lock (sync)
        {
            // Cleared first so that a later Connected status starts no setup and a connection
            // failure is not reported.
            connectRequested = false;
        }
        connectTimeout?.Dispose();
        device.CancelConnection();
    }

    public void SetCallback(IBluetoothSensorCallback callback) => this.callback = callback;

    public void UnsetCallback(IBluetoothSensorCallback callback)
    {
        // Clears only when the given callback is the current one, so an old owner cannot remove a
        // newer callback.
        if (this.callback == callback)
        {
            this.callback = null;
        }
    }

    /// <summary>
    /// Stops this instance's overall stream with one unqueued write and lets go of the device:
    /// no more callbacks, no tracking. The connection itself is left alone (another instance may
    /// use it).
    /// </summary>
    public void ThrowAway()
    {
        bool wasStreaming;
        lock (sync)
        {
            // Read under the lock so that the stop command is sent only if this instance had a
            // stream running.
            wasStreaming = overallAction != null;
            overallAction = null;
            capture?.Timeout?.Dispose();
            capture = null;
            connectRequested = false;
            callback = null;
            OnDisconnected = null;
        }

        if (wasStreaming)
        {
            // Unqueued so it does not wait behind queued writes; it fails at once if setup never
            // found the command characteristic.
            _ = Write(commandChar, [CMD_STOP_OVERALL], queued: false);
        }
        connectTimeout?.Dispose();
        // After this no status events reach the instance, so it is never set up again.
        deviceSubscriptions.Dispose();
        connectionSubscriptions.Dispose();
    }

    /// <summary>
    /// Continuations run asynchronously, so TrySetResult does not run the awaiting code inline on
    /// the thread that completes the task.
    /// </summary>
    private static TaskCompletionSource<bool> NewConnectedSource() => new(TaskCreationOptions.RunContinuationsAsynchronously);

    private void OnDeviceStatus(ConnectionStatus status)
    {
        bool setUp;
        bool wasConnected;
        Capture lostCapture = null;
        lock (sync)
        {
            // Repeated statuses are dropped, so the cleanup and callbacks below run once per
            // change.
            if (status == lastStatus)
            {
                return;
            }

            // Remembered so that OnDisconnected fires only when a connection was actually up, not
            // when an attempt goes straight to Disconnected.
            wasConnected = lastStatus == ConnectionStatus.Connected;
            lastStatus = status;
            // Setup starts only for a Connected status after a Connect call, and BeginSetUp lets
            // only one start.
            setUp = status == ConnectionStatus.Connected && connectRequested && BeginSetUp();
            // On disconnect every per-connection item is cleared under the lock: the capture is
            // taken out to fail it outside the lock, pending diagnostics waiters are dropped
            // uncalled, and the characteristic fields are nulled so later writes return Failed.
            if (status == ConnectionStatus.Disconnected)
            {
                isSetUp = false;
                lostCapture = capture;
                capture?.Timeout?.Dispose();
                capture = null;
                overallAction = null;
                diagnosticsActions.Clear();
                commandChar = null;
                statusChar = null;
                CurrentMeasureStatus = QuickCollectConstants.QuickCollectMeasureStatus.Disconnected;
                connectionSubscriptions.Dispose();
                connectionSubscriptions = new CompositeDisposable();
            }
        }

        // Every distinct status change is passed to the callback.
        Report(cb => cb.OnConnectionStatus(this, status));
        if (status == ConnectionStatus.Disconnected)
        {
            connectTimeout?.Dispose();
            // False ends any wait on the current source; a source already completed with true is
            // left as it is.
            DeviceFullyConnectedSource.TrySetResult(false);
            if (lostCapture != null)
            {
                // The lost capture's onFailed runs, but unlike FailCapture there is no OnException
                // report.
                scheduler.Schedule(() => lostCapture.OnFailed?.Invoke());
            }
            if (wasConnected)
            {
                scheduler.Schedule(() => OnDisconnected?.Invoke());
            }
        }

        // Started last and outside the lock, since SetUp awaits GATT calls.
        if (setUp)
        {
            _ = SetUp();
        }
    }

    /// <summary>
    /// Called under the lock: true when no setup is done or running, and one may start now.
    /// </summary>
    private bool BeginSetUp()
    {
        if (isSetUp || isSettingUp)
        {
            return false;
        }

        // Cleared only in SetUp's finally, so every true result must be followed by a SetUp call,
        // or no setup can ever start again.
        isSettingUp = true;
        return true;
    }

    private void OnConnectionFailed(BleException e)
    {
        // Failures of connections this instance did not request, or has already given up on, are
        // not reported.
        if (!connectRequested)
        {
            return;
        }

        connectRequested = false;
        connectTimeout?.Dispose();
        DeviceFullyConnectedSource.TrySetResult(false);
        ReportException(BluetoothDeviceErrorCode.ConnectionAttemptFailed, "Could not connect to the sensor", e);
    }

    private void OnConnectTimeout()
    {
        // A completed source means setup already succeeded or the attempt already failed, so the
        // timer has nothing left to end.
        if (DeviceFullyConnectedSource.Task.IsCompleted)
        {
            return;
        }

        connectRequested = false;
        DeviceFullyConnectedSource.TrySetResult(false);
        device.CancelConnection();
        ReportException(BluetoothDeviceErrorCode.Timeout, "The sensor did not connect in time", null);
    }

    /// <summary>
    /// Reads the device information and battery, subscribes to the notifications, reads the status
    /// and the MK24 revision; then the sensor counts as fully connected.
    /// </summary>
    private async Task SetUp()
    {
        try
        {
            var all = new List<IGattCharacteristic>();
            // Each of the three services must be found within GattTimeout, or a BleException goes
            // to the catch; the characteristics of all three are pooled for Find.
            foreach (var serviceUuid in new[] { QC_SERVICE, BluetoothConstants.DIS_SERVICE, BluetoothConstants.BATTERY_SERVICE })
            {
                var service = await device.GetKnownService(Guid.Parse(serviceUuid)).FirstOrDefaultAsync().Timeout(GattTimeout)
                    ?? throw new BleException($"Service {serviceUuid} not found");
                all.AddRange(await service.DiscoverCharacteristics().ToList().Timeout(GattTimeout));
            }

            // Throws for a missing characteristic, so any single missing one fails the whole
            // setup.
            IGattCharacteristic Find(string uuid) => all.FirstOrDefault(c => c.Uuid == Guid.Parse(uuid))
                ?? throw new BleException($"Characteristic {uuid} not found");

            // The model number comes from the hardware revision; serial and firmware revision are
            // ASCII with trailing NUL padding removed, so "AB" followed by two zero bytes becomes
            // "AB".
            var hardwareRevision = QuickCollectHardwareRevisionParser.ParseHardwareRevision(await Read(Find(BluetoothConstants.DEVICE_HW_REV_CHAR)));
            ModelNumber = QuickCollectModelNumberParser.FromHardwareRevision(hardwareRevision);
            Serial = Encoding.ASCII.GetString(await Read(Find(BluetoothConstants.DEVICE_SERIALNR_CHAR))).TrimEnd('\0');
            FirmwareRevision = Encoding.ASCII.GetString(await Read(Find(BluetoothConstants.DEVICE_FW_REV_CHAR))).TrimEnd('\0');
            var battery = Find(BluetoothConstants.BATTERY_LEVEL_CHAR);
            // Read once directly here, then kept current by its notifications.
            OnBattery(await Read(battery));

            // The container is captured once, so this setup's subscriptions go to the connection
            // they belong to; if a disconnect swaps the field meanwhile, the old container is
            // already disposed and disposes them at once.
            var subscriptions = connectionSubscriptions;
            // Each handler subscribes before notifications are enabled, so no early notification
            // is lost.
            await Listen(subscriptions, battery, OnBattery);
            await Listen(subscriptions, Find(STATUS_CHAR), bytes => OnStatus(bytes));
            await Listen(subscriptions, Find(OVERALL_CHAR), OnOverall);
            await Listen(subscriptions, Find(DATA_CHAR), OnData);
            await Listen(subscriptions, Find(RESPONSE_CHAR), OnResponse);

            // The command and status fields are set only after all notifications are on, so no
            // write can go out before its responses can be received.
            lock (sync)
            {
                characteristics = all;
                commandChar = Find(COMMAND_CHAR);
                statusChar = Find(STATUS_CHAR);
            }
            // Fills dataStatus before anyone asks for it.
            OnStatus(await Read(statusChar));

            // Without diagnostics the sensor still works; only the core revision stays unknown.
            var diagnostics = new TaskCompletionSource<QuickCollectDiagnosticData>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The setup waits for the first diagnostics result or GattTimeout, whichever comes
            // first; a later result only completes a source nobody awaits any more.
            GetFirmwareDiagnostics(d => diagnostics.TrySetResult(d));
            if (await Task.WhenAny(diagnostics.Task, Task.Delay(GattTimeout)) == diagnostics.Task)
            {
                Mk24CoreFirmwareRevision = diagnostics.Task.Result.Mk24Revision.ToString();
            }
            else
            {
                logger.WithParams(GetSensorParametersForLog(false)).Warn("QuickCollect sent no diagnostics on connect");
            }

            // A keep-alive set earlier, e.g. by DisableInactivityTimer, is sent again on every
            // setup, with 0 minutes meaning never switch off.
            if (ShouldKeepAlive)
            {
                await Write(commandChar, [CMD_INACTIVITY_TIMER, 0]);
            }

            // Only from here on do captures and status changes treat the sensor as ready.
            lock (sync)
            {
                isSetUp = true;
                CurrentMeasureStatus = QuickCollectConstants.QuickCollectMeasureStatus.Idle;
            }
            connectTimeout?.Dispose();
            DeviceFullyConnectedSource.TrySetResult(true);
        }
        catch (Exception e)
        {
            // A failure caused by the connection dropping is left to the Disconnected handling,
            // which already completes the source with false.
            if (!device.IsConnected())
            {
                return;
            }

            logger.WithParams(GetSensorParametersForLog(true)).Warn(e, "QuickCollect setup failed");
            connectRequested = false;
            connectTimeout?.Dispose();
            DeviceFullyConnectedSource.TrySetResult(false);
            ReportException(BluetoothDeviceErrorCode.ConnectionAttemptFailed, "Could not set up the sensor", e);
            // Cancelled so that a half set-up sensor does not stay connected.
            device.CancelConnection();
        }
        finally
        {
            lock (sync)
            {
                // Cleared on every path, so a later Connected status or Connect call can try
                // again.
                isSettingUp = false;
            }
        }
    }

    private static async Task Listen(CompositeDisposable subscriptions, IGattCharacteristic characteristic, Action<byte[]> handler)
    {
        subscriptions.Add(characteristic.WhenNotificationReceived().Subscribe(r => handler(r.Data)));
        await characteristic.EnableNotifications().Timeout(GattTimeout);
    }

    #endregion

    #region notifications

    private void OnBattery(byte[] bytes)
    {
        // Empty or null payloads are ignored; the first byte is the level in percent, so 0x4B
        // gives 75.
        if (bytes is not { Length: > 0 })
        {
            return;
        }

        BatteryLevel = bytes[0];
        Report(cb => cb.OnBatteryLevel(this, bytes[0]));
    }

    /// <summary>
    /// Keeps the status and, once the running capture is ready, asks for its transfer.
    /// </summary>
    private QuickCollectDataStatus OnStatus(byte[] bytes)
    {
        // Status from setup, from the read-back after a write and from notifications all passes
        // through here, so dataStatus holds the latest one.
        var status = new QuickCollectDataStatusParser().Parse(bytes);
        Capture ready = null;
        lock (sync)
        {
            dataStatus = status;
            var running = capture;
            // The read command goes out once per capture: TransferRequested ignores repeated ready
            // statuses, and the ready flag that counts depends on the capture kind, IsTWFDataReady
            // for signature and IsAiODataReady for all-in-one.
            if (running is { TransferRequested: false }
                && (running.Signature != null ? status.IsTWFDataReady : status.IsAiODataReady))
            {
                running.TransferRequested = true;
                if (running.Signature != null)
                {
                    // A signature result carries the status that was current when its data became
                    // ready.
                    running.Signature.Configuration = status;
                }
                ready = running;
            }
        }

        if (ready != null)
        {
            // The read command gets a fresh CaptureTimeout window, and the chunks restart it
            // again.
            RestartCaptureTimeout(ready);
            _ = SendCaptureCommand(ready, ready.Signature != null ? CMD_READ_SIGNATURE : CMD_READ_ALL_IN_ONE);
        }
        return status;
    }

    private void OnOverall(byte[] bytes)
    {
        // Read once, so a stop between the check and the schedule still delivers this packet to
        // the old action rather than to null.
        var action = overallAction;
        if (action == null)
        {
            return;
        }

        var data = QuickCollectOverallDataParser.Parse(bytes);
        scheduler.Schedule(() => action(data));
    }

    private void OnData(byte[] bytes)
    {
        Capture running;
        lock (sync)
        {
            running = capture;
        }
        // Chunks that arrive with no capture, or before its transfer was requested, are dropped.
        if (running is not { TransferRequested: true })
        {
            return;
        }

        RestartCaptureTimeout(running);
        try
        {
            if (running.AllInOne != null)
            {
                // The first chunk has the layout of an overall packet, flag byte included.
                if (running.ChunksReceived++ == 0)
                {
                    // Only the first chunk sets the overload flag; every chunk, the first
                    // included, still goes to the spectrum parser.
                    running.AllInOne.SetDataStatusOverload(QuickCollectOverallDataParser.Parse(bytes).Overload);
                }
                running.AllInOne.ParseSpectrumDataFromBytes(bytes);
            }
            else
            {
                running.Signature.ParseSignatureDataFromBytes(bytes);
            }
        }
        catch (Exception e)
        {
            // A parser exception ends the capture with InvalidDataFormat; later chunks then find
            // no capture and are dropped.
            FailCapture(running, BluetoothDeviceErrorCode.InvalidDataFormat, "Invalid measurement data", e);
        }
    }

    private void OnResponse(byte[] bytes)
    {
        // Only diagnostic responses, first byte 0x4F, are handled here.
        if (bytes is not { Length: > 0 } || bytes[0] != 0x4F)
        {
            return;
        }

        try
        {
            // A false result leaves the waiters registered for a later response.
            if (!QuickCollectControlResponseParser.ParseDiagnosticData(bytes))
            {
                return;
            }
        }
        catch (Exception e)
        {
            logger.Warn(e, "Invalid QuickCollect diagnostic data");
            return;
        }

        // The waiters are copied and cleared under the lock, then each one is scheduled with the
        // same data object, so one result answers every pending request.
        var data = QuickCollectControlResponseParser.DiagnosticData();
        List<Action<QuickCollectDiagnosticData>> actions;
        lock (sync)
        {
            actions = diagnosticsActions.ToList();
            diagnosticsActions.Clear();
        }
        foreach (var action in actions)
        {
            scheduler.Schedule(() => action(data));
        }
    }

    #endregion

    #region measurements

    public bool IsMeasuring() => CurrentMeasureStatus == QuickCollectConstants.QuickCollectMeasureStatus.Measuring;

    public void StartOverallMeasurement(Action<QuickCollectOverallData> onData)
    {
        lock (sync)
        {
            // A second start redirects the stream to the new callback.
            overallAction = onData;
            // Only a set-up sensor changes status, so a disconnected one keeps reporting
            // Disconnected.
            if (isSetUp)
            {
                CurrentMeasureStatus = QuickCollectConstants.QuickCollectMeasureStatus.Measuring;
            }
        }
        // The command is sent either way; without a connection the write fails and SendCommand
        // reports nothing.
        _ = SendCommand([CMD_START_OVERALL]);
    }

    public void StopOverallMeasurement()
    {
        lock (sync)
        {
            overallAction = null;
            // Stays Measuring while a capture still runs.
            if (isSetUp && capture == null)
            {
                CurrentMeasureStatus = QuickCollectConstants.QuickCollectMeasureStatus.Idle;
            }
        }
        _ = SendCommand([CMD_STOP_OVERALL]);
    }

    public void StartAllInOneMeasurement(string guid, Action<QuickCollectFFTData> onCompleted, Action<int> onProgress = null, Action onFailed = null)
    {
        var started = new Capture(guid, onFailed);
        // The parser's completion goes through Complete, so onCompleted runs only if this capture
        // is still the running one; progress reaches the caller on the scheduler.
        started.AllInOne = new QuickCollect3In1DataParser(
            data => Complete(started, () => onCompleted?.Invoke(data)),
            progress => scheduler.Schedule(() => onProgress?.Invoke(progress)));
        StartCapture(started, CMD_START_ALL_IN_ONE);
    }

    /// <summary>
    /// The result's Configuration is the status the sensor reported when the capture was ready.
    /// </summary>
    public void StartSignatureMeasurement(string guid, Action<ISignatureData> onCompleted, Action<int> onProgress = null, Action onFailed = null)
    {
        var started = new Capture(guid, onFailed);
        started.Signature = new QuickCollectSignatureDataParser(
            data => Complete(started, () => onCompleted?.Invoke(data)),
            progress => scheduler.Schedule(() => onProgress?.Invoke(progress)));
        StartCapture(started, CMD_START_SIGNATURE);
    }

    /// <summary>
    /// Drops the running capture without calling its callbacks.
    /// </summary>
    public void StopDataCapture()
    {
        lock (sync)
        {
            // Later chunks and statuses then find no capture, and a pending command failure finds
            // EndCapture false, so none of the dropped capture's callbacks fire.
            capture?.Timeout?.Dispose();
            capture = null;
            if (isSetUp)
            {
                CurrentMeasureStatus = overallAction != null
                    ? QuickCollectConstants.QuickCollectMeasureStatus.Measuring
                    : QuickCollectConstants.QuickCollectMeasureStatus.Idle;
            }
        }
    }

    private void StartCapture(Capture started, byte opcode)
    {
        lock (sync)
        {
            // One capture at a time, and only on a set-up sensor; a refused start still calls the
            // caller's onFailed through the scheduler.
            if (capture != null || !isSetUp)
            {
                logger.WithParam("pointId", started.PointId).Warn(capture != null ? "A capture is already running" : "The sensor is not connected");
                scheduler.Schedule(() => started.OnFailed?.Invoke());
                return;
            }

            capture = started;
            CurrentMeasureStatus = QuickCollectConstants.QuickCollectMeasureStatus.Measuring;
        }

        // Started before the write, so a sensor that never reports its data as ready still ends
        // the capture after CaptureTimeout.
        RestartCaptureTimeout(started);
        _ = SendCaptureCommand(started, opcode);
    }

    private async Task SendCaptureCommand(Capture running, byte opcode)
    {
        var result = await Write(commandChar, [opcode]);
        // Failed and DidNotRespond both end the capture; FailCapture does nothing if the capture
        // has already ended.
        if (result != WriteCommandStatus.Success)
        {
            FailCapture(running, BluetoothDeviceErrorCode.CommandResponseTimeout, $"Command {opcode:X2} was not taken", null);
        }
    }

    private void RestartCaptureTimeout(Capture running)
    {
        // Disposing the old timer first means only the latest window can fire; a timer that fires
        // after the capture ended finds EndCapture false.
        running.Timeout?.Dispose();
        running.Timeout = Observable.Timer(CaptureTimeout)
            .Subscribe(_ => FailCapture(running, BluetoothDeviceErrorCode.Timeout, "The sensor stopped answering during the measurement", null));
    }

    private bool EndCapture(Capture running)
    {
        lock (sync)
        {
            // The reference check lets only the first of completion, failure, timeout or stop end
            // a capture; the others find another capture or null and return false.
            if (capture != running)
            {
                return false;
            }

            capture = null;
            running.Timeout?.Dispose();
            // Falls back to Measuring while an overall stream still runs, otherwise to Idle.
            CurrentMeasureStatus = overallAction != null
                ? QuickCollectConstants.QuickCollectMeasureStatus.Measuring
                : QuickCollectConstants.QuickCollectMeasureStatus.Idle;
            return true;
        }
    }

    private void Complete(Capture running, Action onCompleted)
    {
        if (EndCapture(running))
        {
            scheduler.Schedule(onCompleted);
        }
    }

    private void FailCapture(Capture running, BluetoothDeviceErrorCode code, string message, Exception e)
    {
        if (!EndCapture(running))
        {
            return;
        }

        // The failure is logged with the point id, the caller's onFailed runs, and the error also
        // goes to the callback's OnException.
        logger.WithParam("pointId", running.PointId).WithParams(GetSensorParametersForLog(true)).Warn(e, message);
        scheduler.Schedule(() => running.OnFailed?.Invoke());
        ReportException(code, message, e);
    }

    /// <summary>
    /// Per-capture state; each start method sets exactly one of AllInOne and Signature, which
    /// selects the ready flag in OnStatus, the read opcode and the chunk parser.
    /// </summary>
    private sealed class Capture
    {
        public Capture(string pointId, Action onFailed)
        {
            PointId = pointId;
            OnFailed = onFailed;
        }

        public string PointId { get; }
        public Action OnFailed { get; }
        public QuickCollect3In1DataParser AllInOne { get; set; }
        public QuickCollectSignatureDataParser Signature { get; set; }
        public bool TransferRequested { get; set; }
        /// <summary>
        /// Counts all-in-one chunks only, to spot the first one.
        /// </summary>
        public int ChunksReceived { get; set; }
        public IDisposable Timeout { get; set; }
    }

    #endregion

    #region commands

    /// <summary>
    /// Writes the settings (the status layout, see QuickCollectDataStatusParser) and reads them back;
    /// settings the sensor did not take count as Failed.
    /// </summary>
    public void WriteSettings(string pointId, QuickCollectDataStatus settings, Action<WriteCommandStatus> onStatus) =>
        _ = WriteAndConfirm(statusChar, ToBytes(settings), onStatus, settings, pointId);

    /// <summary>
    /// Uses the same retry and status read-back as the settings, but with no expected settings
    /// nothing is compared; a failed read-back still gives Failed.
    /// </summary>
    public void TurnOffLED(Action<WriteCommandStatus> action) =>
        _ = WriteAndConfirm(commandChar, [CMD_LED_OFF], action, null, null);

    /// <summary>
    /// The status last read, or null before the first read.
    /// </summary>
    public QuickCollectConstants.ExternalSensorICPStatus? GetExternalSensorICPStatus() => dataStatus?.ExternalSensorICPStatus;

    public void GetFirmwareDiagnostics(Action<QuickCollectDiagnosticData> onData)
    {
        lock (sync)
        {
            // Several requests made before an answer each register a waiter and each send a
            // command; the first complete result answers all of them.
            diagnosticsActions.Add(onData);
        }
        _ = SendCommand([CMD_DIAGNOSTICS]);
    }

    /// <summary>
    /// Queued behind earlier writes, unlike ResetWithoutQueue.
    /// </summary>
    public void Reset() => _ = SendCommand([CMD_RESET]);

    /// <summary>
    /// Writes the reset at once, ahead of anything queued.
    /// </summary>
    public async Task ResetWithoutQueue() => await Write(commandChar, [CMD_RESET], queued: false);

    public void DisableInactivityTimer()
    {
        // Set first, so a later setup repeats the command even when this write fails.
        ShouldKeepAlive = true;
        _ = SendCommand([CMD_INACTIVITY_TIMER, 0]);
    }

    /// <summary>
    /// A command the caller does not wait for; a failure is reported through OnException.
    /// </summary>
    private async Task SendCommand(byte[] command)
    {
        var result = await Write(commandChar, command);
        // Failures without a connection are not reported, since the disconnect is reported on its
        // own.
        if (result != WriteCommandStatus.Success && device.IsConnected())
        {
            ReportException(BluetoothDeviceErrorCode.CommandResponseTimeout, $"Command {command[0]:X2} was not taken", null);
        }
    }

    /// <summary>
    /// Reports DidNotRespond and tries once more when a write gets no answer; on success the status
    /// is read again, so the ICP status the caller checks next is current.
    /// </summary>
    private async Task WriteAndConfirm(IGattCharacteristic characteristic, byte[] value, Action<WriteCommandStatus> onStatus,
        QuickCollectDataStatus expected, string pointId)
    {
        var result = await Write(characteristic, value);
        // Only a timeout triggers the single retry, and the caller sees DidNotRespond before the
        // final status; a Failed first write is not retried.
        if (result == WriteCommandStatus.DidNotRespond)
        {
            scheduler.Schedule(() => onStatus?.Invoke(WriteCommandStatus.DidNotRespond));
            result = await Write(characteristic, value);
        }

        if (result == WriteCommandStatus.Success)
        {
            // A read failure gives null instead of throwing, which turns the result into Failed.
            var bytes = await Read(statusChar, throwOnFailure: false);
            // OnStatus also updates dataStatus and may request a capture transfer, as a status
            // notification would.
            var status = bytes == null ? null : OnStatus(bytes);
            if (status == null)
            {
                result = WriteCommandStatus.Failed;
            }
            else if (expected != null && !status.SettingsEquals(expected))
            {
                // The write went through but the sensor reports other settings; the difference is
                // logged under the point id.
                logger.WithParam("pointId", pointId)
                    .WithParam("diff", expected.SettingsDiffForLogging(status))
                    .Warn("QuickCollect did not take the settings");
                result = WriteCommandStatus.Failed;
            }
        }

        // A second timeout is reported as Failed, so the caller's last status is always Success or
        // Failed.
        var final = result == WriteCommandStatus.DidNotRespond ? WriteCommandStatus.Failed : result;
        scheduler.Schedule(() => onStatus?.Invoke(final));
    }

    /// <summary>
    /// One GATT write in queue order: Success, Failed (not connected or refused) or DidNotRespond
    /// (no answer in time).
    /// </summary>
    private async Task<WriteCommandStatus> Write(IGattCharacteristic characteristic, byte[] value, bool queued = true)
    {
        // Checked before queueing, so a write with no connection or no characteristic returns at
        // once without waiting.
        if (characteristic == null || !device.IsConnected())
        {
            return WriteCommandStatus.Failed;
        }

        if (queued)
        {
            await writeQueue.WaitAsync();
        }
        try
        {
            // Queued and unqueued writes are spaced alike, measured from the end of the previous
            // write.
            if (workaroundSettings?.GetIsSlowBleEnabled() == true)
            {
                var wait = lastWrite + SlowBleWriteInterval - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    await Task.Delay(wait);
                }
            }

            // With no answer in time, Timeout throws a TimeoutException, which maps to
            // DidNotRespond; any other exception, e.g. a refused write, maps to Failed.
            await characteristic.Write(value).Timeout(GattTimeout);
            return WriteCommandStatus.Success;
        }
        catch (TimeoutException)
        {
            return WriteCommandStatus.DidNotRespond;
        }
        catch (Exception e)
        {
            logger.Debug($"QuickCollect write failed: {e.Message}");
            return WriteCommandStatus.Failed;
        }
        finally
        {
            // Updated after a failure too, so the next write in slow mode waits as well.
            lastWrite = DateTime.UtcNow;
            if (queued)
            {
                writeQueue.Release();
            }
        }
    }

    private async Task<byte[]> Read(IGattCharacteristic characteristic, bool throwOnFailure = true)
    {
        try
        {
            // With throwOnFailure true, errors and timeouts propagate, which in SetUp ends the
            // setup.
            return (await characteristic.Read().Timeout(GattTimeout)).Data;
        }
        catch (Exception) when (!throwOnFailure)
        {
            return null;
        }
    }

    /// <summary>
    /// The settings in the 8-byte status layout that QuickCollectDataStatusParser reads; bytes 0
    /// and 2 (capture flags, run mode, ICP status) belong to the sensor and are sent as 0.
    /// </summary>
    private static byte[] ToBytes(QuickCollectDataStatus s) =>
    [
        0,
        (byte)(((int)s.SampleRate & 0x07) | (((int)s.SampleAmount & 0x07) << 4)),
        0,
        (byte)(((int)s.EnvelopeSelectionBand & 0x03) | (((int)s.ViewSignal & 0x03) << 2) | (((int)s.YAxisUnit & 0x0F) << 4)),
        (byte)(((int)s.ExternalSensorUnit & 0x0F) | (((int)s.ExternalSensorSensitivity & 0x07) << 4) | (((int)s.ExternalSensorICP & 0x01) << 7)),
        (byte)(((int)s.XAxisUnit & 0x03) | (((int)s.YAxisDisplay & 0x03) << 2) | (((int)s.InputRange & 0x0F) << 4)),
        (byte)(((int)s.DetectionType & 0x07) | (((int)s.HighPassFilter & 0x07) << 3) | (((int)s.WindowType & 0x03) << 6)),
        (byte)((int)s.Temperature & 0x03)
    ];

    #endregion

    #region reporting

    /// <summary>
    /// The base fields are always present; verbose adds the slow BLE mode and, once a status is
    /// known, the ICP status and the settings under the sensor.settings prefix.
    /// </summary>
    public List<(string, string)> GetSensorParametersForLog(bool verbose)
    {
        var parameters = new List<(string, string)>
        {
            ("sensor.type", nameof(QuickCollectSensor)),
            ("sensor.id", ID.ToString()),
            ("sensor.name", Name),
            ("sensor.serial", Serial),
            ("sensor.model", ModelNumber.ToString()),
            ("sensor.firmwareRevision", FirmwareRevision),
            ("sensor.mk24CoreFirmwareRevision", Mk24CoreFirmwareRevision),
            ("sensor.batteryLevel", BatteryLevel.ToString()),
            ("sensor.connectionStatus", ConnectionStatus.ToString()),
            ("sensor.measureStatus", CurrentMeasureStatus.ToString())
        };

        if (verbose)
        {
            parameters.Add(("sensor.slowBle", (workaroundSettings?.GetIsSlowBleEnabled() ?? false).ToString()));
            // Copied to a local so that a concurrent status update cannot swap it between the null
            // check and the reads.
            var status = dataStatus;
            if (status != null)
            {
                parameters.Add(("sensor.icpStatus", status.ExternalSensorICPStatus.ToString()));
                parameters.AddRange(status.SettingsForLogging("sensor.settings"));
            }
        }
        return parameters;
    }

    private void Report(Action<IBluetoothSensorCallback> action)
    {
        // The callback is read once, so one unset afterwards still gets this call; with no
        // callback set nothing is scheduled.
        var target = callback;
        if (target != null)
        {
            scheduler.Schedule(() => action(target));
        }
    }

    /// <summary>
    /// The parameters are gathered when the scheduled call runs, not when the error happened, so
    /// they show the state at that later moment.
    /// </summary>
    private void ReportException(BluetoothDeviceErrorCode code, string message, Exception inner) =>
        Report(cb => cb.OnException(this, new BluetoothDeviceException(code, message, inner)
        {
            SensorLogParameters = GetSensorParametersForLog(true)
        }));

    #endregion
}
