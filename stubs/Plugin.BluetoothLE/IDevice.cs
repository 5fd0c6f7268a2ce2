// Stands in for the Plugin.BluetoothLE package, which no package registry serves: a peripheral
// and its GATT characteristics.
namespace Plugin.BluetoothLE;

public interface IDevice
{
    Guid Uuid { get; }

    string Name { get; }

    ConnectionStatus Status { get; }

    void CancelConnection();
}

public static class DeviceExtensions
{
    public static bool IsConnected(this IDevice device) => device.Status == ConnectionStatus.Connected;
}

public interface IGattCharacteristic
{
}
