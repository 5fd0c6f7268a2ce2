// Stands in for the Plugin.BluetoothLE package, which no package registry serves: a peripheral,
// its connection and its GATT services.
namespace Plugin.BluetoothLE;

public interface IDevice
{
    Guid Uuid { get; }

    string Name { get; }

    ConnectionStatus Status { get; }

    /// <summary>
    /// Current MTU; RequestMtu changes it.
    /// </summary>
    int MtuSize { get; }

    /// <summary>
    /// Starts connecting; the outcome comes through WhenStatusChanged and WhenConnectionFailed.
    /// </summary>
    void Connect(ConnectionConfig config = null);

    void CancelConnection();

    /// <summary>
    /// Gives the current status on subscription, then each change.
    /// </summary>
    IObservable<ConnectionStatus> WhenStatusChanged();

    IObservable<BleException> WhenConnectionFailed();

    /// <summary>
    /// Gives the service with this UUID, or completes empty when the device has none.
    /// </summary>
    IObservable<IGattService> GetKnownService(Guid serviceUuid);

    IObservable<IGattService> DiscoverServices();

    /// <summary>
    /// Gives the MTU agreed with the device.
    /// </summary>
    IObservable<int> RequestMtu(int size);
}

public static class DeviceExtensions
{
    public static bool IsConnected(this IDevice device) => device.Status == ConnectionStatus.Connected;
}

public class ConnectionConfig
{
    public bool AutoConnect { get; set; } = true;
}
