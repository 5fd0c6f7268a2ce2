// Stands in for the Plugin.BluetoothLE package (simulated radio for hosts without Bluetooth): the
// base of the simulated devices. A subclass adds its services and characteristics in its
// constructor, answers writes in OnWrite and sends data with SimulatedCharacteristic.Notify.
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Plugin.BluetoothLE.Simulation;

public class SimulatedDevice : IDevice
{
    readonly List<SimulatedService> services = new();
    readonly BehaviorSubject<ConnectionStatus> status = new(ConnectionStatus.Disconnected);
    readonly Subject<BleException> connectionFailed = new();
    int attempt;

    public SimulatedDevice(Guid uuid, string name)
    {
        Uuid = uuid;
        Name = name;
        Advertisement.LocalName = name;
    }

    public Guid Uuid { get; }

    public string Name { get; }

    public ConnectionStatus Status => status.Value;

    public int MtuSize { get; private set; } = 20;

    /// <summary>
    /// What scans give for this device (each scan result gets a copy).
    /// </summary>
    public SimulatedAdvertisementData Advertisement { get; } = new();

    /// <summary>
    /// The device's own thread: connection changes, GATT operations and notifications run here in order.
    /// </summary>
    public IScheduler Scheduler { get; } = new EventLoopScheduler();

    public TimeSpan ConnectDelay { get; set; } = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Largest MTU RequestMtu agrees to.
    /// </summary>
    public int MaxMtu { get; set; } = 247;

    /// <summary>
    /// Out of range: not advertising, and connecting fails.
    /// </summary>
    public bool InRange { get; set; } = true;

    public virtual bool IsAdvertising => InRange && Status == ConnectionStatus.Disconnected;

    internal SimulatedAdapter Adapter { get; set; }

    protected SimulatedService AddService(Guid uuid)
    {
        var service = new SimulatedService(this, uuid);
        services.Add(service);
        return service;
    }

    /// <summary>
    /// Gives what a read returns; by default the characteristic's Value.
    /// </summary>
    protected virtual byte[] OnRead(SimulatedCharacteristic characteristic) => characteristic.Value;

    /// <summary>
    /// Called on Write and WriteWithoutResponse, after Value is set to the data.
    /// </summary>
    protected virtual void OnWrite(SimulatedCharacteristic characteristic, byte[] data)
    {
    }

    protected virtual void OnNotificationsChanged(SimulatedCharacteristic characteristic, bool enabled)
    {
    }

    protected virtual void OnConnected()
    {
    }

    protected virtual void OnDisconnected()
    {
    }

    internal byte[] HandleRead(SimulatedCharacteristic characteristic) => OnRead(characteristic);

    internal void HandleWrite(SimulatedCharacteristic characteristic, byte[] data) => OnWrite(characteristic, data);

    internal void HandleNotificationsChanged(SimulatedCharacteristic characteristic, bool enabled) =>
        OnNotificationsChanged(characteristic, enabled);

    public void Connect(ConnectionConfig config = null)
    {
        Scheduler.Schedule(() =>
        {
            if (Status != ConnectionStatus.Disconnected)
                return;
            var current = ++attempt;
            status.OnNext(ConnectionStatus.Connecting);
            Scheduler.Schedule(ConnectDelay, () =>
            {
                if (current != attempt || Status != ConnectionStatus.Connecting)
                    return;
                if (!InRange || (Adapter != null && Adapter.Status != AdapterStatus.PoweredOn))
                {
                    status.OnNext(ConnectionStatus.Disconnected);
                    connectionFailed.OnNext(new BleException($"Could not connect to {Name}"));
                    return;
                }
                MtuSize = 20;
                status.OnNext(ConnectionStatus.Connected);
                OnConnected();
            });
        });
    }

    public void CancelConnection() => DropConnection();

    /// <summary>
    /// The link ends from the device's side (out of range, reboot, adapter off).
    /// </summary>
    public void DropConnection()
    {
        Scheduler.Schedule(() =>
        {
            if (Status == ConnectionStatus.Disconnected)
                return;
            attempt++;
            var wasConnected = Status == ConnectionStatus.Connected;
            foreach (var characteristic in services.SelectMany(s => s.Characteristics))
                characteristic.IsNotifying = false;
            status.OnNext(ConnectionStatus.Disconnected);
            if (wasConnected)
                OnDisconnected();
        });
    }

    public IObservable<ConnectionStatus> WhenStatusChanged() => status.ObserveOn(ThreadPoolScheduler.Instance);

    public IObservable<BleException> WhenConnectionFailed() => connectionFailed.ObserveOn(ThreadPoolScheduler.Instance);

    public IObservable<IGattService> GetKnownService(Guid serviceUuid) =>
        Run<IGattService>(() => services.Where(s => s.Uuid == serviceUuid).Take(1).ToList());

    public IObservable<IGattService> DiscoverServices() => Run<IGattService>(() => services.ToList());

    public IObservable<int> RequestMtu(int size) => Run(() =>
    {
        MtuSize = Math.Min(size, MaxMtu);
        return new[] { MtuSize };
    });

    /// <summary>
    /// Runs a GATT operation on the device's thread when connected (else fails with BleException) and
    /// gives its results on the thread pool.
    /// </summary>
    internal IObservable<T> Run<T>(Func<IEnumerable<T>> operation) => Observable.Create<T>(observer =>
        Scheduler.Schedule(() =>
        {
            if (Status != ConnectionStatus.Connected)
            {
                observer.OnError(new BleException($"{Name} is not connected"));
                return;
            }
            List<T> results;
            try
            {
                results = operation().ToList();
            }
            catch (Exception e)
            {
                observer.OnError(e);
                return;
            }
            foreach (var result in results)
                observer.OnNext(result);
            observer.OnCompleted();
        })).ObserveOn(ThreadPoolScheduler.Instance);
}

public class SimulatedAdvertisementData : IAdvertisementData
{
    public Guid[] ServiceUuids { get; set; }

    public byte[] ManufacturerData { get; set; }

    public string LocalName { get; set; }

    internal SimulatedAdvertisementData Copy() => (SimulatedAdvertisementData)MemberwiseClone();
}
