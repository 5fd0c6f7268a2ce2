// Stands in for the Plugin.BluetoothLE package (simulated radio for hosts without Bluetooth): an
// adapter that finds the simulated devices added to it. CrossBleAdapter.Current is one unless the host sets another.
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Plugin.BluetoothLE.Simulation;

/// <summary>
/// Scans here find no radio devices, only the simulated devices passed to Add that are advertising,
/// and report each of them again every ScanInterval. A scan started while the adapter is off fails
/// at once with BleException, and StopScan ends every scan that is running.
/// </summary>
public class SimulatedAdapter : IAdapter
{
    readonly List<SimulatedDevice> devices = new();
    readonly BehaviorSubject<AdapterStatus> status = new(AdapterStatus.PoweredOn);
    readonly Subject<System.Reactive.Unit> stopScan = new();
    int scans;

    public AdapterStatus Status => status.Value;

    /// <summary>Switches the radio on or off, as the phone's Bluetooth setting does.</summary>
    public void Power(bool on) => status.OnNext(on ? AdapterStatus.PoweredOn : AdapterStatus.PoweredOff);

    public bool IsScanning => scans > 0;

    /// <summary>
    /// How often a scan reports each advertising device.
    /// </summary>
    public TimeSpan ScanInterval { get; set; } = TimeSpan.FromMilliseconds(200);

    public void Add(SimulatedDevice device)
    {
        device.Adapter = this;
        lock (devices)
            devices.Add(device);
    }

    public IObservable<AdapterStatus> WhenStatusChanged() => status.ObserveOn(ThreadPoolScheduler.Instance);

    public IObservable<IScanResult> Scan(ScanConfig config) => Observable.Defer(() =>
    {
        if (Status != AdapterStatus.PoweredOn)
            return Observable.Throw<IScanResult>(new BleException($"Adapter is {Status}"));
        Interlocked.Increment(ref scans);
        return Observable.Timer(TimeSpan.Zero, ScanInterval)
            .TakeUntil(stopScan)
            .SelectMany(_ => Devices().Where(d => d.IsAdvertising).Select(d => (IScanResult)new SimulatedScanResult(d)))
            .Finally(() => Interlocked.Decrement(ref scans));
    }).ObserveOn(ThreadPoolScheduler.Instance);

    public void StopScan() => stopScan.OnNext(System.Reactive.Unit.Default);

    public IObservable<IDevice> GetKnownDevice(Guid deviceId) =>
        Observable.Defer(() => Observable.Return<IDevice>(Devices().FirstOrDefault(d => d.Uuid == deviceId)))
            .ObserveOn(ThreadPoolScheduler.Instance);

    public IObservable<IEnumerable<IDevice>> GetConnectedDevices() =>
        Observable.Defer(() => Observable.Return<IEnumerable<IDevice>>(
                Devices().Where(d => d.Status == ConnectionStatus.Connected).ToList()))
            .ObserveOn(ThreadPoolScheduler.Instance);

    SimulatedDevice[] Devices()
    {
        lock (devices)
            return devices.ToArray();
    }

    class SimulatedScanResult : IScanResult
    {
        public SimulatedScanResult(SimulatedDevice device)
        {
            Device = device;
            AdvertisementData = device.Advertisement.Copy();
        }

        public IDevice Device { get; }

        public IAdvertisementData AdvertisementData { get; }
    }
}
