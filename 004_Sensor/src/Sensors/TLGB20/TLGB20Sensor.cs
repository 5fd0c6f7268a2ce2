/*
 * Drives the grease gun's Bluetooth link and turns its notifications into typed callbacks. Connect
 * subscribes once to the device's status and failure streams and starts the link. When the device
 * reports Connected, SetUp discovers the characteristics, subscribes to the notifying ones and
 * reads identity, battery and configuration; only then does it set Connected and complete
 * DeviceFullyConnectedSource. Notifications pass through OnNotification, which checks their length
 * and calls the one registered action per kind. A device Disconnected clears characteristics,
 * subscriptions and status and swaps in a fresh completion source.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using Plugin.BluetoothLE;
using Sensor.Services;
using Sensor.Sensors.TLGB20.TLGB20Models;

namespace Sensor.Sensors.TLGB20;

/// <summary>
/// The TLGB20 grease gun over Bluetooth LE. Name, device information and battery come from the
/// standard services (BluetoothConstants); lubrication, commands and configuration from the gun's
/// data service (BluetoothConstantsCGG.TLGB20_DATA_SERVICE) with the characteristics below.
/// Multi-byte values are little-endian. Notifications and callbacks run on the scheduler.
/// </summary>
public class TLGB20Sensor : ITLGB20Sensor
{
    /// <summary>
    /// Write [TLGB20Command as byte][payload]; the gun answers on RESPONSE_CHAR.
    /// </summary>
    public const string COMMAND_CHAR = "6A1F2C41-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Notify [TLGB20Command as byte][1 = success, 0 = failure].
    /// </summary>
    public const string RESPONSE_CHAR = "6A1F2C42-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Write [LubricationUnit as byte][float32 quantity]; the gun notifies Initialized, then Ready,
    /// and counts the dispensed quantity from zero again.
    /// </summary>
    public const string LUBRICATION_SETTINGS_CHAR = "6A1F2C43-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Notify [LubricationStatus as byte].
    /// </summary>
    public const string LUBRICATION_STATUS_CHAR = "6A1F2C44-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Notify [float32 quantity dispensed since the settings, in their unit].
    /// </summary>
    public const string DATA_CHAR = "6A1F2C45-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Notify [TLGB20ActionButtonPressedCommand as byte].
    /// </summary>
    public const string ACTION_BUTTON_CHAR = "6A1F2C46-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Read [grease density in 0.01 g/cm³][flashlight 1 = on][gun color]; write [grease density]
    /// alone.
    /// </summary>
    public const string CONFIGURATION_CHAR = "6A1F2C47-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Read: revision strings of the BLE module and of the mainboard.
    /// </summary>
    public const string BLE_FW_REV_CHAR = "6A1F2C48-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Read as a UTF-8 string into BleHardwareRevision by SetUp.
    /// </summary>
    public const string BLE_HW_REV_CHAR = "6A1F2C49-3B7E-4D95-9C21-7E5B0D48A3F6";
    /// <summary>
    /// Read the same way into MainboardFirmwareRevision.
    /// </summary>
    public const string MAINBOARD_FW_REV_CHAR = "6A1F2C4A-3B7E-4D95-9C21-7E5B0D48A3F6";

    /// <summary>
    /// OpenGatt subscribes to these in order; if one is absent, Characteristic throws and the
    /// connect fails. Battery level is listed so that changes reach callback.OnBatteryLevel.
    /// </summary>
    static readonly string[] NotifyingCharacteristics =
    {
        RESPONSE_CHAR, LUBRICATION_STATUS_CHAR, DATA_CHAR, ACTION_BUTTON_CHAR, BluetoothConstants.BATTERY_LEVEL_CHAR
    };

    readonly IDevice device;
    readonly IMainThreadScheduler scheduler;
    /// <summary>
    /// Filled by OpenGatt and keyed by parsed Guid, so lookups do not depend on the letter case of
    /// the uuid string; empty before setup and after a disconnect.
    /// </summary>
    readonly Dictionary<Guid, IGattCharacteristic> characteristics = new();
    /// <summary>
    /// Clear disposes every notification subscription, so rediscovery and disconnects leave no old
    /// ones firing.
    /// </summary>
    readonly CompositeDisposable notifications = new();
    /// <summary>
    /// Created by the first Connect only (??=), so connecting again adds no second handler for each
    /// event.
    /// </summary>
    IDisposable statusSubscription;
    IDisposable failureSubscription;
    IBluetoothSensorCallback callback;
    /// <summary>
    /// Null until a status notification arrives, and null again after a disconnect.
    /// </summary>
    LubricationStatus? lubricationStatus;

    /// <summary>
    /// One listener per kind: registering replaces the previous one, and a notification with no
    /// listener is dropped.
    /// </summary>
    Action<LubricationStatus> onLubricationStatus;
    Action<TLGB20Data> onData;
    Action<CommandResponse> onCommandResponse;
    Action<TLGB20ActionButtonPressedCommand> onActionButtonPressed;

    public TLGB20Sensor(IDevice device, IMainThreadScheduler scheduler)
    {
        this.device = device;
        this.scheduler = scheduler;
        // A null device gives an empty ID and no name.
        ID = device?.Uuid ?? Guid.Empty;
        Name = device?.Name;
    }

    public Guid ID { get; protected init; }
    /// <summary>
    /// The advertised name until the gun's own name (Generic Access) is read after connecting.
    /// </summary>
    public string Name { get; protected set; }
    /// <summary>
    /// -1 means not read yet.
    /// </summary>
    public int BatteryLevel { get; private set; } = -1;
    public ConnectionStatus ConnectionStatus { get; private set; } = ConnectionStatus.Disconnected;
    /// <summary>
    /// Continuations run asynchronously, so code awaiting the connection does not run inline inside
    /// TrySetResult during setup or disconnect.
    /// </summary>
    public TaskCompletionSource<bool> DeviceFullyConnectedSource { get; private set; } = NewConnectedSource();

    public string Manufacturer { get; private set; }
    public string ModelNumber { get; private set; }
    public string SerialNumber { get; private set; }
    public string HardwareRevision { get; private set; }
    public string FirmwareRevision { get; private set; }
    public string BleFirmwareRevision { get; private set; }
    public string BleHardwareRevision { get; private set; }
    public string MainboardFirmwareRevision { get; private set; }
    public float GreaseDensity { get; private set; }
    public bool FlashlightOn { get; private set; }
    public int GunColor { get; private set; }

    /// <summary>
    /// Connected is reported once the gun's characteristics, information and configuration are read;
    /// a failure there is reported as ConnectionAttemptFailed and the link is closed.
    /// </summary>
    public virtual void Connect(IBluetoothSensorCallback callback = null)
    {
        if (callback != null)
        {
            SetCallback(callback);
        }

        // Device events are moved onto the scheduler, where OnDeviceStatus and the failure report
        // run.
        statusSubscription ??= device.WhenStatusChanged().ObserveOn(scheduler).Subscribe(OnDeviceStatus);
        failureSubscription ??= device.WhenConnectionFailed().ObserveOn(scheduler)
            .Subscribe(e => Report(BluetoothDeviceErrorCode.ConnectionAttemptFailed, $"Could not connect to {Name}", e));
        // Only starts the link; Connected is reported later by SetUp.
        device.Connect();
    }

    public virtual void Disconnect()
    {
        // State is cleared in OnDeviceStatus when the device reports Disconnected, not here.
        device.CancelConnection();
    }

    public void SetCallback(IBluetoothSensorCallback callback)
    {
        this.callback = callback;
    }

    public void UnsetCallback(IBluetoothSensorCallback callback)
    {
        // Only the callback currently set is removed, so unsetting an old one keeps a newer one.
        if (this.callback == callback)
        {
            this.callback = null;
        }
    }

    public bool IsMeasuring() => lubricationStatus == LubricationStatus.Lubricating;

    public List<(string, string)> GetSensorParametersForLog(bool verbose)
    {
        var parameters = new List<(string, string)>
        {
            ("SensorType", nameof(TLGB20Sensor)),
            ("SensorName", Name),
            ("SerialNumber", SerialNumber),
            ("FirmwareRevision", FirmwareRevision)
        };
        // Report uses the short form; verbose adds revision, battery and density details.
        if (verbose)
        {
            parameters.Add(("BleFirmwareRevision", BleFirmwareRevision));
            parameters.Add(("MainboardFirmwareRevision", MainboardFirmwareRevision));
            parameters.Add(("BatteryLevel", BatteryLevel.ToString(CultureInfo.InvariantCulture)));
            parameters.Add(("GreaseDensity", GreaseDensity.ToString(CultureInfo.InvariantCulture)));
        }
        return parameters;
    }

    public void OnLubricationStatusAction(Action<LubricationStatus> onStatus) => onLubricationStatus = onStatus;

    public void OnDataAction(Action<TLGB20Data> onData) => this.onData = onData;

    public void OnCommandResponseAction(Action<CommandResponse> onResponse) => onCommandResponse = onResponse;

    public void OnActionButtonPressedAction(Action<TLGB20ActionButtonPressedCommand> onActionButtonPressedAction) =>
        onActionButtonPressed = onActionButtonPressedAction;

    public async Task ReadConfiguration()
    {
        var configuration = await Read(CONFIGURATION_CHAR);
        // Needs at least three bytes; a shorter read throws. Example: [90, 1, 2] gives density
        // 0.9, flashlight on, color 2.
        GreaseDensity = configuration[0] / 100f;
        FlashlightOn = configuration[1] != 0;
        GunColor = configuration[2];
    }

    public async Task<bool> IsFlashLightOn()
    {
        await ReadConfiguration();
        return FlashlightOn;
    }

    public async Task<float> GetGreaseDensity()
    {
        await ReadConfiguration();
        return GreaseDensity;
    }

    /// <summary>
    /// The gun holds the density in one byte of hundredths, hence 0.01 to 2.55 g/cm³.
    /// </summary>
    public async Task SetGreaseDensity(float density)
    {
        if (density < 0.01f || density > 2.55f)
        {
            throw new ArgumentOutOfRangeException(nameof(density), density, "The grease density must be 0.01 to 2.55");
        }

        // Rounded to hundredths, so 0.876 becomes 88. The property stores 0.88 only after the
        // write has succeeded, matching what the gun holds.
        var hundredths = (byte)Math.Round(density * 100);
        await Write(CONFIGURATION_CHAR, new[] { hundredths });
        GreaseDensity = hundredths / 100f;
    }

    public async Task<int> GetGunColor()
    {
        await ReadConfiguration();
        return GunColor;
    }

    public async Task SetDeviceName(string name)
    {
        await Write(BluetoothConstants.DEVICE_NAME_CHAR, Encoding.UTF8.GetBytes(name));
        // The name changes locally only after the write has succeeded.
        Name = name;
    }

    public async Task SendCommand(TLGB20Command command, byte[] additionalData = null)
    {
        // The command byte leads; a null payload sends the command byte alone.
        await Write(COMMAND_CHAR, [(byte)command, .. additionalData ?? []]);
    }

    public async Task SendLubricationSettings(float quantity, LubricationUnit unit)
    {
        var settings = new byte[5];
        settings[0] = (byte)unit;
        // Example: 5 g sends [1, 00, 00, A0, 40], the unit byte followed by 5.0 as a little-endian
        // float.
        BinaryPrimitives.WriteSingleLittleEndian(settings.AsSpan(1), quantity);
        await Write(LUBRICATION_SETTINGS_CHAR, settings);
    }

    /// <summary>
    /// A real gun dispenses when its trigger is pulled; only MockTLGB20Sensor makes data here.
    /// </summary>
    public virtual Task TriggerMockDataCollection() => Task.CompletedTask;

    /// <summary>
    /// Finds the characteristics and enables the gun's notifications.
    /// </summary>
    protected virtual async Task OpenGatt()
    {
        // Cleared first, so a repeated setup starts with no stale characteristics or
        // subscriptions.
        notifications.Clear();
        characteristics.Clear();
        foreach (var service in await device.DiscoverServices().ToList())
        {
            foreach (var characteristic in await service.DiscoverCharacteristics().ToList())
            {
                // A UUID found in more than one service keeps the last one discovered.
                characteristics[characteristic.Uuid] = characteristic;
            }
        }

        foreach (var uuid in NotifyingCharacteristics)
        {
            var characteristic = Characteristic(uuid);
            // Subscribed before notifications are enabled, so the first ones are not missed.
            notifications.Add(characteristic.WhenNotificationReceived().ObserveOn(scheduler)
                .Subscribe(result => OnNotification(uuid, result.Data)));
            await characteristic.EnableNotifications();
        }
    }

    protected virtual async Task<byte[]> Read(string uuid) => (await Characteristic(uuid).Read()).Data;

    protected virtual async Task Write(string uuid, byte[] data) => await Characteristic(uuid).Write(data);

    /// <summary>
    /// Reads what the gun tells about itself, then reports it connected.
    /// </summary>
    protected async Task SetUp()
    {
        try
        {
            // The reads run one after another; any failure, including a missing characteristic,
            // skips the rest.
            await OpenGatt();
            Manufacturer = await ReadString(BluetoothConstants.MANUFACTURER_NAME_CHAR);
            ModelNumber = await ReadString(BluetoothConstants.MODEL_NUMBER_CHAR);
            SerialNumber = await ReadString(BluetoothConstants.DEVICE_SERIALNR_CHAR);
            HardwareRevision = await ReadString(BluetoothConstants.DEVICE_HW_REV_CHAR);
            FirmwareRevision = await ReadString(BluetoothConstants.DEVICE_FW_REV_CHAR);
            BleFirmwareRevision = await ReadString(BLE_FW_REV_CHAR);
            BleHardwareRevision = await ReadString(BLE_HW_REV_CHAR);
            MainboardFirmwareRevision = await ReadString(MAINBOARD_FW_REV_CHAR);
            // Replaces the advertised name with the gun's own.
            Name = await ReadString(BluetoothConstants.DEVICE_NAME_CHAR);
            BatteryLevel = (await Read(BluetoothConstants.BATTERY_LEVEL_CHAR))[0];
            await ReadConfiguration();
        }
        catch (Exception e)
        {
            // Waiters learn false first; TrySetResult tolerates a source that is already
            // completed.
            DeviceFullyConnectedSource.TrySetResult(false);
            Report(BluetoothDeviceErrorCode.ConnectionAttemptFailed, $"Could not set up {Name}", e);
            Disconnect();
            return;
        }

        // Connected is set only here, after setup; the device's own Connected event starts SetUp
        // instead.
        SetConnectionStatus(ConnectionStatus.Connected);
        DeviceFullyConnectedSource.TrySetResult(true);
    }

    /// <summary>
    /// A pending connect ends with false; the next connect gets a new source.
    /// </summary>
    protected void OnDisconnected()
    {
        notifications.Clear();
        characteristics.Clear();
        // IsMeasuring turns false.
        lubricationStatus = null;
        DeviceFullyConnectedSource.TrySetResult(false);
        // Anyone still holding the old source saw false; the next connect completes the new one.
        DeviceFullyConnectedSource = NewConnectedSource();
        SetConnectionStatus(ConnectionStatus.Disconnected);
    }

    /// <summary>
    /// Parses a notification of the gun and hands it to the registered listener.
    /// </summary>
    protected void OnNotification(string uuid, byte[] data)
    {
        // Minimum lengths: a float for data, command plus result for responses, one byte
        // otherwise. Extra bytes are ignored.
        var length = uuid switch { DATA_CHAR => 4, RESPONSE_CHAR => 2, _ => 1 };
        if (data == null || data.Length < length)
        {
            Report(BluetoothDeviceErrorCode.InvalidDataFormat, $"Notification of {uuid} has {data?.Length ?? 0} bytes, expected {length}");
            return;
        }

        switch (uuid)
        {
            case LUBRICATION_STATUS_CHAR:
                // Kept so that IsMeasuring follows the gun.
                lubricationStatus = (LubricationStatus)data[0];
                onLubricationStatus?.Invoke(lubricationStatus.Value);
                break;
            case DATA_CHAR:
                // Read as a 32-bit float and widened to double.
                onData?.Invoke(new TLGB20Data { TotalQuantity = BinaryPrimitives.ReadSingleLittleEndian(data) });
                break;
            case ACTION_BUTTON_CHAR:
                onActionButtonPressed?.Invoke((TLGB20ActionButtonPressedCommand)data[0]);
                break;
            case RESPONSE_CHAR:
                // Any nonzero second byte counts as success.
                onCommandResponse?.Invoke(new CommandResponse { Response = (TLGB20Command)data[0], Success = data[1] != 0 });
                break;
            case BluetoothConstants.BATTERY_LEVEL_CHAR:
                BatteryLevel = data[0];
                callback?.OnBatteryLevel(this, BatteryLevel);
                break;
        }
    }

    async void OnDeviceStatus(ConnectionStatus status)
    {
        switch (status)
        {
            case ConnectionStatus.Connected:
                await SetUp();
                break;
            case ConnectionStatus.Disconnected:
                // Runs only when not already disconnected, so repeated Disconnected events clear
                // state and notify the callback once.
                if (ConnectionStatus != ConnectionStatus.Disconnected)
                {
                    OnDisconnected();
                }
                break;
            // Other statuses pass straight to the callback.
            default:
                SetConnectionStatus(status);
                break;
        }
    }

    void SetConnectionStatus(ConnectionStatus status)
    {
        ConnectionStatus = status;
        callback?.OnConnectionStatus(this, status);
    }

    void Report(BluetoothDeviceErrorCode errorCode, string message, Exception innerException = null)
    {
        // Without a callback the error is dropped.
        callback?.OnException(this, new BluetoothDeviceException(errorCode, message, innerException)
        {
            SensorLogParameters = GetSensorParametersForLog(false)
        });
    }

    async Task<string> ReadString(string uuid) => Encoding.UTF8.GetString(await Read(uuid));

    /// <summary>
    /// A missing characteristic throws BleException; inside SetUp that becomes
    /// ConnectionAttemptFailed.
    /// </summary>
    IGattCharacteristic Characteristic(string uuid) =>
        characteristics.TryGetValue(Guid.Parse(uuid), out var characteristic)
            ? characteristic
            : throw new BleException($"{Name} has no characteristic {uuid} (not connected?)");

    static TaskCompletionSource<bool> NewConnectedSource() =>
        new(TaskCreationOptions.RunContinuationsAsynchronously);
}
