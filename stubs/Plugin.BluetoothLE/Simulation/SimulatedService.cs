// Stands in for the Plugin.BluetoothLE package (simulated radio for hosts without Bluetooth): a
// simulated device's GATT services and characteristics.
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Plugin.BluetoothLE.Simulation;

public class SimulatedService : IGattService
{
    readonly List<SimulatedCharacteristic> characteristics = new();

    internal SimulatedService(SimulatedDevice device, Guid uuid)
    {
        SimulatedDevice = device;
        Uuid = uuid;
    }

    public Guid Uuid { get; }

    public IDevice Device => SimulatedDevice;

    public SimulatedDevice SimulatedDevice { get; }

    public IReadOnlyList<SimulatedCharacteristic> Characteristics => characteristics;

    public SimulatedCharacteristic AddCharacteristic(Guid uuid, byte[] value = null)
    {
        var characteristic = new SimulatedCharacteristic(this, uuid, value);
        characteristics.Add(characteristic);
        return characteristic;
    }

    public IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds) =>
        SimulatedDevice.Run<IGattCharacteristic>(() => characteristics.Where(c => characteristicIds.Contains(c.Uuid)).ToList());

    public IObservable<IGattCharacteristic> DiscoverCharacteristics() =>
        SimulatedDevice.Run<IGattCharacteristic>(() => characteristics.ToList());
}

public class SimulatedCharacteristic : GattCharacteristic, IGattCharacteristic
{
    readonly Subject<CharacteristicGattResult> notifications = new();

    internal SimulatedCharacteristic(SimulatedService service, Guid uuid, byte[] value)
    {
        SimulatedService = service;
        Uuid = uuid;
        Value = value;
    }

    public Guid Uuid { get; }

    public IGattService Service => SimulatedService;

    public SimulatedService SimulatedService { get; }

    public byte[] Value { get; set; }

    public bool IsNotifying { get; internal set; }

    SimulatedDevice Device => SimulatedService.SimulatedDevice;

    public IObservable<CharacteristicGattResult> Read() => Device.Run(() =>
    {
        Value = Device.HandleRead(this);
        return new[] { new CharacteristicGattResult(this, Value) };
    });

    public IObservable<CharacteristicGattResult> Write(byte[] value) => Device.Run(() =>
    {
        Value = value;
        Device.HandleWrite(this, value);
        return new[] { new CharacteristicGattResult(this, value) };
    });

    public IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value) => Write(value);

    public IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationIfAvailable = false) =>
        SetNotifying(true);

    public IObservable<CharacteristicGattResult> DisableNotifications() => SetNotifying(false);

    public IObservable<CharacteristicGattResult> WhenNotificationReceived() =>
        notifications.ObserveOn(ThreadPoolScheduler.Instance);

    /// <summary>
    /// Device side: sends data to the WhenNotificationReceived subscribers, after what is already
    /// queued on the device; dropped unless connected with notifications enabled.
    /// </summary>
    public void Notify(byte[] data)
    {
        Device.Scheduler.Schedule(() =>
        {
            if (Device.Status != ConnectionStatus.Connected || !IsNotifying)
                return;
            Value = data;
            notifications.OnNext(new CharacteristicGattResult(this, data));
        });
    }

    IObservable<CharacteristicGattResult> SetNotifying(bool enabled) => Device.Run(() =>
    {
        IsNotifying = enabled;
        Device.HandleNotificationsChanged(this, enabled);
        return new[] { new CharacteristicGattResult(this, null) };
    });
}
