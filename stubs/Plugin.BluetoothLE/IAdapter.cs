// Stands in for the Plugin.BluetoothLE package, which no package registry serves: the adapter,
// scanning and known-device lookups.
namespace Plugin.BluetoothLE;

public interface IAdapter
{
    AdapterStatus Status { get; }

    bool IsScanning { get; }

    IObservable<AdapterStatus> WhenStatusChanged();

    /// <summary>
    /// Scans until the subscription is disposed or StopScan is called.
    /// </summary>
    IObservable<IScanResult> Scan(ScanConfig config);

    void StopScan();

    /// <summary>
    /// Gives null when no device with this id is known.
    /// </summary>
    IObservable<IDevice> GetKnownDevice(Guid deviceId);

    IObservable<IEnumerable<IDevice>> GetConnectedDevices();
}
