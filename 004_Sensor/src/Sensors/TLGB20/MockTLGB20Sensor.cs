/*
 * Stands in for the gun without a radio by overriding the hooks of TLGB20Sensor. OpenGatt does
 * nothing, Read answers from fields and fixed strings, and Write updates those fields and calls
 * OnNotification directly. Connect runs the base SetUp at once, so the usual reads fill the
 * properties and Connected is reported. Notifications are raised directly by Write and
 * TriggerMockDataCollection rather than through a scheduler.
 */
using System.Buffers.Binary;
using System.Text;
using Plugin.BluetoothLE;
using Sensor.Sensors.TLGB20.TLGB20Models;

namespace Sensor.Sensors.TLGB20;

/// <summary>
/// The grease gun of the demo mode (AppFeatureFlags.UseMockCGG, MockFindSensorsService): it works
/// without a radio, answering the gun's protocol in memory. TriggerMockDataCollection dispenses the
/// quantity of the last lubrication settings, stroke by stroke.
/// </summary>
public class MockTLGB20Sensor : TLGB20Sensor
{
    /// <summary>
    /// Fixed, so the demo gun keeps the same ID every time it is created.
    /// </summary>
    static readonly Guid MockId = new("5D0C7F12-8E4A-4B61-A3D9-2F6E1B7C9A04");
    const float StrokeVolume = 1.3f; // cm³ per stroke
    const float GramsPerOunce = 28.349523f;
    static readonly TimeSpan StrokeInterval = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Density in hundredths, as CONFIGURATION_CHAR holds it: 90 means 0.9 g/cm³.
    /// </summary>
    byte greaseDensity = 90;
    bool flashlightOn;
    /// <summary>
    /// Invalid and zero until lubrication settings are written, which makes
    /// TriggerMockDataCollection dispense a single 1.3 cm³ stroke.
    /// </summary>
    LubricationUnit unit = LubricationUnit.Invalid;
    float quantity;

    /// <summary>
    /// No scheduler is passed; the overridden Connect does not subscribe to the device events that
    /// would use one.
    /// </summary>
    public MockTLGB20Sensor(IDevice device)
        : base(device, null)
    {
        ID = MockId;
        Name = "TLGB20 Demo";
    }

    public override async void Connect(IBluetoothSensorCallback callback = null)
    {
        if (callback != null)
        {
            SetCallback(callback);
        }

        await SetUp();
    }

    /// <summary>
    /// Runs the disconnect cleanup at once.
    /// </summary>
    public override void Disconnect() => OnDisconnected();

    /// <summary>
    /// Enough strokes for the quantity of the settings (at least one); the total is reported after
    /// each stroke.
    /// </summary>
    public override async Task TriggerMockDataCollection()
    {
        var density = greaseDensity / 100f;
        var perStroke = unit switch
        {
            LubricationUnit.Gram => StrokeVolume * density,
            LubricationUnit.Oz => StrokeVolume * density / GramsPerOunce,
            _ => StrokeVolume
        };
        // Example: 5 g at density 0.9 is 1.17 g a stroke, so ceil(4.27) = 5 strokes, the last
        // reporting 5.85 g.
        var strokes = Math.Max(1, (int)Math.Ceiling(quantity / perStroke));

        OnNotification(LUBRICATION_STATUS_CHAR, [(byte)LubricationStatus.Lubricating]);
        for (var stroke = 1; stroke <= strokes; stroke++)
        {
            await Task.Delay(StrokeInterval);
            var total = new byte[4];
            // The running total as a little-endian float, as DATA_CHAR carries it.
            BinaryPrimitives.WriteSingleLittleEndian(total, stroke * perStroke);
            OnNotification(DATA_CHAR, total);
        }
        OnNotification(LUBRICATION_STATUS_CHAR, [(byte)LubricationStatus.Done]);
    }

    protected override Task OpenGatt() => Task.CompletedTask;

    /// <summary>
    /// Configuration reports gun color 1; every characteristic not listed, including the revision
    /// ones, reads "1.0".
    /// </summary>
    protected override Task<byte[]> Read(string uuid) => Task.FromResult(uuid switch
    {
        CONFIGURATION_CHAR => [greaseDensity, (byte)(flashlightOn ? 1 : 0), 1],
        BluetoothConstants.BATTERY_LEVEL_CHAR => [100],
        BluetoothConstants.DEVICE_NAME_CHAR => Encoding.UTF8.GetBytes(Name),
        BluetoothConstants.MANUFACTURER_NAME_CHAR => Encoding.UTF8.GetBytes("Demo"),
        BluetoothConstants.MODEL_NUMBER_CHAR => Encoding.UTF8.GetBytes("TLGB20"),
        BluetoothConstants.DEVICE_SERIALNR_CHAR => Encoding.UTF8.GetBytes("DEMO-0001"),
        _ => Encoding.UTF8.GetBytes("1.0")
    });

    protected override Task Write(string uuid, byte[] data)
    {
        switch (uuid)
        {
            case CONFIGURATION_CHAR:
                // Only the density byte is taken, matching the single-byte configuration write.
                greaseDensity = data[0];
                break;
            case LUBRICATION_SETTINGS_CHAR:
                unit = (LubricationUnit)data[0];
                quantity = BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(1));
                // Both statuses are sent at once, in the order the settings characteristic
                // describes.
                OnNotification(LUBRICATION_STATUS_CHAR, [(byte)LubricationStatus.Initialized]);
                OnNotification(LUBRICATION_STATUS_CHAR, [(byte)LubricationStatus.Ready]);
                break;
            case COMMAND_CHAR:
                var command = (TLGB20Command)data[0];
                // Only the flashlight commands change state; every command is answered as
                // successful.
                if (command is TLGB20Command.FlashlightOpen or TLGB20Command.FlashlightCloseOK)
                {
                    flashlightOn = command == TLGB20Command.FlashlightOpen;
                }
                OnNotification(RESPONSE_CHAR, [data[0], 1]);
                break;
        }
        return Task.CompletedTask;
    }
}
