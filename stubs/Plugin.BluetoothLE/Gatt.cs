// Stands in for the Plugin.BluetoothLE package, which no package registry serves: GATT services,
// characteristics and the results of their operations.
namespace Plugin.BluetoothLE;

public interface IGattService
{
    Guid Uuid { get; }

    IDevice Device { get; }

    IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds);

    IObservable<IGattCharacteristic> DiscoverCharacteristics();
}

public interface IGattCharacteristic
{
    Guid Uuid { get; }

    IGattService Service { get; }

    /// <summary>
    /// The last value read, written or notified.
    /// </summary>
    byte[] Value { get; }

    IObservable<CharacteristicGattResult> Read();

    IObservable<CharacteristicGattResult> Write(byte[] value);

    IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value);

    IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationIfAvailable = false);

    IObservable<CharacteristicGattResult> DisableNotifications();

    /// <summary>
    /// Gives each notification while notifications are enabled; does not enable them.
    /// </summary>
    IObservable<CharacteristicGattResult> WhenNotificationReceived();
}

public class CharacteristicGattResult
{
    public CharacteristicGattResult(IGattCharacteristic characteristic, byte[] data)
    {
        Characteristic = characteristic;
        Data = data;
    }

    public IGattCharacteristic Characteristic { get; }

    public byte[] Data { get; }
}
