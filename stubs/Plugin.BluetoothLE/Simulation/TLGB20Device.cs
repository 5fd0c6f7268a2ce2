// A simulated device for hosts without Bluetooth: the TLGB20 grease gun. It advertises the gun's
// data service and answers the GATT protocol that the sensor library's TLGB20Sensor defines (its
// UUIDs, byte layouts and enum numbers are repeated here, as this library sits below that one).
using System.Buffers.Binary;
using System.Reactive.Concurrency;
using System.Text;

namespace Plugin.BluetoothLE.Simulation;

public class TLGB20Device : SimulatedDevice
{
    public static readonly Guid DataService = Gun(0x40);

    // LubricationStatus
    const byte Initialized = 0, Ready = 1, Lubricating = 2, Done = 3;
    // TLGB20Command: the gun's own commands are 0 (GetVoltageAndCurrent) to 7 (FlashlightCloseOK).
    const byte GetLubricationStatus = 1, SetFlashlight = 3, FlashlightOpen = 6, FlashlightCloseOK = 7;
    // LubricationUnit (3 = cm³)
    const byte Gram = 1, Oz = 2;
    const float GramsPerOunce = 28.349523f;

    readonly SimulatedCharacteristic deviceName, command, response, settings, status, data, button, configuration;
    byte lubricationStatus = Initialized;
    byte unit;
    float dispensedVolume;
    byte densityHundredths = 90;
    bool flashlightOn;

    public TLGB20Device(Guid uuid, string name, string serialNumber)
        : base(uuid, name)
    {
        Advertisement.ServiceUuids = new[] { DataService };

        deviceName = AddService(Sig(0x1800)).AddCharacteristic(Sig(0x2A00), Encoding.UTF8.GetBytes(name));
        var information = AddService(Sig(0x180A));
        information.AddCharacteristic(Sig(0x2A29), Encoding.UTF8.GetBytes("Simulated Tools"));
        information.AddCharacteristic(Sig(0x2A24), Encoding.UTF8.GetBytes("TLGB20"));
        information.AddCharacteristic(Sig(0x2A25), Encoding.UTF8.GetBytes(serialNumber));
        information.AddCharacteristic(Sig(0x2A26), Encoding.UTF8.GetBytes("1.4.0"));
        information.AddCharacteristic(Sig(0x2A27), Encoding.UTF8.GetBytes("B"));
        AddService(Sig(0x180F)).AddCharacteristic(Sig(0x2A19), new byte[] { 87 });

        var gun = AddService(DataService);
        command = gun.AddCharacteristic(Gun(0x41));
        response = gun.AddCharacteristic(Gun(0x42));
        settings = gun.AddCharacteristic(Gun(0x43));
        status = gun.AddCharacteristic(Gun(0x44), new[] { lubricationStatus });
        data = gun.AddCharacteristic(Gun(0x45));
        button = gun.AddCharacteristic(Gun(0x46));
        configuration = gun.AddCharacteristic(Gun(0x47));
        gun.AddCharacteristic(Gun(0x48), Encoding.UTF8.GetBytes("2.1.3"));
        gun.AddCharacteristic(Gun(0x49), Encoding.UTF8.GetBytes("1.0"));
        gun.AddCharacteristic(Gun(0x4A), Encoding.UTF8.GetBytes("1.7.2"));
    }

    /// <summary>
    /// Grease one trigger stroke pushes out, in cm³.
    /// </summary>
    public float StrokeVolume { get; set; } = 1.3f;

    public TimeSpan StrokeInterval { get; set; } = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Time the gun takes from receiving lubrication settings (Initialized) to Ready.
    /// </summary>
    public TimeSpan SettingsDelay { get; set; } = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// g/cm³; the gun holds it in hundredths.
    /// </summary>
    public float GreaseDensity => densityHundredths / 100f;

    /// <summary>
    /// The user pumps the gun: once lubrication settings were received, it notifies Lubricating, the
    /// total quantity after each stroke (in the unit of the settings), then Done.
    /// </summary>
    public void PullTrigger(int strokes)
    {
        Scheduler.Schedule(() =>
        {
            if (Status != ConnectionStatus.Connected || strokes < 1 || (lubricationStatus != Ready && lubricationStatus != Done))
                return;
            SetStatus(Lubricating);
            Scheduler.Schedule(StrokeInterval, () => Stroke(strokes));
        });
    }

    protected override byte[] OnRead(SimulatedCharacteristic characteristic) =>
        characteristic == configuration
            ? new byte[] { densityHundredths, (byte)(flashlightOn ? 1 : 0), 2 }
            : characteristic.Value;

    protected override void OnWrite(SimulatedCharacteristic characteristic, byte[] value)
    {
        if (characteristic == settings)
        {
            unit = value[0];
            dispensedVolume = 0;
            SetStatus(Initialized);
            Scheduler.Schedule(SettingsDelay, () => SetStatus(Ready));
        }
        else if (characteristic == configuration)
        {
            densityHundredths = value[0];
        }
        else if (characteristic == deviceName)
        {
            Advertisement.LocalName = Encoding.UTF8.GetString(value);
        }
        else if (characteristic == command)
        {
            Answer(value);
        }
    }

    protected override void OnDisconnected()
    {
        lubricationStatus = Initialized;
        dispensedVolume = 0;
    }

    void Answer(byte[] value)
    {
        var success = value[0] <= FlashlightCloseOK;
        switch (value[0])
        {
            case SetFlashlight:
                success = value.Length > 1;
                flashlightOn = success ? value[1] != 0 : flashlightOn;
                break;
            case FlashlightOpen:
            case FlashlightCloseOK:
                flashlightOn = value[0] == FlashlightOpen;
                break;
        }
        response.Notify(new[] { value[0], (byte)(success ? 1 : 0) });
        if (value[0] == GetLubricationStatus)
            status.Notify(new[] { lubricationStatus });
    }

    void Stroke(int strokesLeft)
    {
        if (lubricationStatus != Lubricating)
            return;
        dispensedVolume += StrokeVolume;
        var grams = dispensedVolume * GreaseDensity;
        var quantity = unit switch { Gram => grams, Oz => grams / GramsPerOunce, _ => dispensedVolume };
        var total = new byte[4];
        BinaryPrimitives.WriteSingleLittleEndian(total, quantity);
        data.Notify(total);
        // The gun reports Done a stroke's time after the last total, as it does over the air.
        if (strokesLeft > 1)
            Scheduler.Schedule(StrokeInterval, () => Stroke(strokesLeft - 1));
        else
            Scheduler.Schedule(StrokeInterval, () => SetStatus(Done));
    }

    void SetStatus(byte value)
    {
        lubricationStatus = value;
        status.Notify(new[] { value });
    }

    static Guid Sig(ushort id) => new($"0000{id:X4}-0000-1000-8000-00805F9B34FB");

    static Guid Gun(byte id) => new($"6A1F2C{id:X2}-3B7E-4D95-9C21-7E5B0D48A3F6");
}
