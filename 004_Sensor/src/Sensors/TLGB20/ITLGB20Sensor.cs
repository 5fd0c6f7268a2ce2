/*
 * Extends the Bluetooth sensor contract with device, BLE module and mainboard information strings,
 * read-only grease density, flashlight and gun color values, listener registration methods that
 * take callbacks, and Task-returning reads, writes and commands.
 */
using System;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using Sensor.Sensors.TLGB20;

namespace Sensor.Sensors.TLGB20;

public interface ITLGB20Sensor : IBluetoothSensor
{
    // Device Information
    public string Manufacturer { get; }
    public string ModelNumber { get; }
    public string SerialNumber { get; }
    public string HardwareRevision { get; }
    public string FirmwareRevision { get; }

    // BLE module information
    public string BleFirmwareRevision { get; }
    public string BleHardwareRevision { get; }

    // MCU
    public string MainboardFirmwareRevision { get; }

    /// <summary>
    /// A synchronous property that sits beside the awaitable GetGreaseDensity and SetGreaseDensity
    /// methods below.
    /// </summary>
    public float GreaseDensity { get; }
    public bool FlashlightOn { get; }

    public int GunColor { get; }

    // Listeners
    public void OnLubricationStatusAction(Action<TLGB20Models.LubricationStatus> onStatus);
    public void OnDataAction(Action<TLGB20Data> onData);
    public void OnCommandResponseAction(Action<TLGB20Models.CommandResponse> onResponse);
    public void OnActionButtonPressedAction(Action<TLGB20Models.TLGB20ActionButtonPressedCommand> onActionButtonPressedAction);

    public Task ReadConfiguration();

    public Task<bool> IsFlashLightOn();

    public Task<float> GetGreaseDensity();

    public Task SetGreaseDensity(float density);

    public Task<int> GetGunColor();

    public Task SetDeviceName(string name);
    /// <summary>
    /// additionalData defaults to null, so a command can be sent with only the command value.
    /// </summary>
    public Task SendCommand(TLGB20Models.TLGB20Command command, byte[] additionalData = null);

    /// <summary>
    /// The quantity only has meaning together with the unit passed alongside it.
    /// </summary>
    public Task SendLubricationSettings(float quantity, TLGB20Models.LubricationUnit unit);

    // Debug purposes
    public Task TriggerMockDataCollection();
}
