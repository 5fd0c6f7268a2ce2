/*
 * Discovers nearby Bluetooth LE sensors through the plugin adapter, sorts each advertisement into
 * one of three sensor types, and keeps a shared list of found sensors plus a map of when each was
 * last seen. Adapter status changes and scan results are moved onto the main-thread scheduler,
 * where they feed the callbacks registered through Scan/ResumeScan, Scanning and
 * SetBluetoothStatusChanged. Starting a scan arms a one-second timer that re-arms itself and drops
 * disconnected sensors not seen for more than ten seconds. FindSensorById skips discovery: it
 * stops the scan and connects straight to a known device. Bluetooth power-off empties both
 * collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using Plugin.BluetoothLE;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollect2;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Sensors.TLGB20;
using Timer = System.Threading.Timer;

namespace Sensor.Services;

public class FindSensorsService : IFindSensorsService
{
    /// <summary>
    /// Milliseconds a disconnected sensor may go unseen before CheckLastFound drops it; compared
    /// against Unix-millisecond timestamps.
    /// </summary>
    private const int LastFoundTimeout = 10000;
    /// <summary>
    /// Shared by scan results, the removal timer, FindSensorById, power-off handling and every
    /// query method.
    /// </summary>
    private readonly ConcurrentList<IBluetoothSensor> foundSensorsList = new ConcurrentList<IBluetoothSensor>();
    /// <summary>
    /// Sensor ID to Unix milliseconds of its latest advertisement. Only sensors with an entry can
    /// time out; the map is cleared whenever a new scan subscription is made and on power-off.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, long> lastFoundMap = new ConcurrentDictionary<Guid, long>();

    private IDisposable removeSensorsTimer;
    private readonly IAdapter adapter;
    private ScanConfig scanConfig;
    private IDisposable scanSubscription;
    private readonly IDisposable adapterSubscription;
    /// <summary>
    /// Starts at the enum's default value and lets ActOnBluetoothStatus ignore repeats of the same
    /// status.
    /// </summary>
    private AdapterStatus currentStatus;
    private Action<List<IBluetoothSensor>> sensorsAction;
    private Action<AdapterStatus> adapterStatusAction;
    private Action<bool> scanningAction;
    /// <summary>
    /// Makes the iOS disconnect-all step run only on the first PoweredOn this instance sees.
    /// </summary>
    private bool initialStateChange = true;

    private readonly bool isPlatformiOS;
    private readonly int platformMajorVersion;
    private readonly IMainThreadScheduler mainThreadScheduler;
    private readonly ILogger logger;
    private readonly IQuickCollectWorkaroundSettings workaroundSettings;

    public FindSensorsService(
        IPlatformInfo platformInfo,
        IMainThreadScheduler mainThreadScheduler,
        ILogger logger,
        IQuickCollectWorkaroundSettings workaroundSettings)
    {
        this.mainThreadScheduler = mainThreadScheduler;
        this.logger = logger;
        this.workaroundSettings = workaroundSettings;

        this.isPlatformiOS = platformInfo.PlatformOS == PlatformOS.iOS;
        this.platformMajorVersion = platformInfo.PlatformVersion.Major;

        this.adapter = CrossBleAdapter.Current;
        this.adapterSubscription = this.adapter.WhenStatusChanged()
            .ObserveOn(this.mainThreadScheduler)
            .Subscribe(this.ActOnBluetoothStatus);
    }

    /// <summary>
    /// Runs on the main-thread scheduler. Unknown and unchanged statuses are dropped, so the
    /// listener hears each real change once.
    /// </summary>
    private void ActOnBluetoothStatus(AdapterStatus status)
    {
        if (status == AdapterStatus.Unknown || status == this.currentStatus)
        {
            return;
        }

        this.currentStatus = status;

        // On iOS the first switch to PoweredOn cancels every connection the adapter reports; later
        // PoweredOn events skip this.
        if (this.isPlatformiOS && this.initialStateChange && status == AdapterStatus.PoweredOn)
        {
            this.DisconnectAllDevices();
            this.initialStateChange = false;
        }

        // QuickCollect sensors are thrown away before the list is cleared; other sensor types are
        // only dropped from the list, so the next scan starts empty.
        if (status == AdapterStatus.PoweredOff)
        {
            foreach (var sensor in this.foundSensorsList.All())
            {
                if (sensor is IQuickCollectSensor quickCollectSensor)
                {
                    quickCollectSensor.ThrowAway();
                }
            }

            this.foundSensorsList.Clear();
            this.lastFoundMap.Clear();
        }

        this.adapterStatusAction?.Invoke(status);
    }

    /// <summary>
    /// Not awaited by its caller; ToList takes a snapshot before each connection is cancelled.
    /// </summary>
    private async void DisconnectAllDevices()
    {
        var connectedDevices = await this.adapter.GetConnectedDevices();

        foreach (var device in connectedDevices.ToList())
        {
            device.CancelConnection();
        }
    }

    /// <summary>
    /// On iOS waits for the first non-Unknown status and reports whether it is PoweredOn; elsewhere
    /// reads the current status at once.
    /// </summary>
    public async Task<bool> BluetoothEnabled()
    {
        // iOS doesn't have a way to request bluetooth so we just wait for it
        if (this.isPlatformiOS)
        {
            // Take(1) ends the subscription after one value, so SetResult is called only once.
            var tcs = new TaskCompletionSource<AdapterStatus>();
            this.adapter.WhenStatusChanged()
                .ObserveOn(this.mainThreadScheduler)
                .Where(status => status != AdapterStatus.Unknown)
                .Take(1)
                .Subscribe(status =>
                    {
                        tcs.SetResult(status);
                    });

            var result = await tcs.Task;
            return result == AdapterStatus.PoweredOn;
        }

        return this.adapter.Status == AdapterStatus.PoweredOn;
    }

    /// <summary>
    /// Holds one scanning listener, replacing any earlier one, and reports the current scanning
    /// state to it at once; passing null clears it.
    /// </summary>
    public void Scanning(Action<bool> scanningAction)
    {
        this.scanningAction = scanningAction;

        if (scanningAction != null)
        {
            scanningAction(this.adapter.IsScanning);
        }
    }

    public void SetBluetoothStatusChanged(Action<AdapterStatus> adapterStatusAction)
    {
        this.adapterStatusAction = adapterStatusAction;
    }

    /// <summary>
    /// Clears only when the same delegate is registered, so a stale caller cannot remove a newer
    /// listener.
    /// </summary>
    public void UnsetBluetoothStatusChanged(Action<AdapterStatus> adapterStatusAction)
    {
        if (adapterStatusAction == this.adapterStatusAction)
        {
            this.adapterStatusAction = null;
        }
    }

    public List<IBluetoothSensor> GetAllSensors()
    {
        return this.foundSensorsList.All();
    }

    public IQuickCollectSensor GetConnectedQuickCollectSensor()
    {
        // First sensor that is both connected and a QuickCollect sensor, or null when there is
        // none.
        return this.GetAllSensors().FirstOrDefault(s => s.ConnectionStatus == ConnectionStatus.Connected && s is IQuickCollectSensor) as IQuickCollectSensor;
    }

    /// <summary>
    /// Returns null with no connected QuickCollect sensor; otherwise returns it once
    /// DeviceFullyConnectedSource completes, whatever value the task yields, and a faulted task
    /// throws to the caller.
    /// </summary>
    public async ValueTask<IQuickCollectSensor> GetFullyConnectedQuickCollectSensor()
    {
        var sensor = this.GetConnectedQuickCollectSensor();
        if (sensor == null)
        {
            return null;
        }

        if (sensor.DeviceFullyConnectedSource.Task.IsCompletedSuccessfully)
        {
            return sensor;
        }

        await sensor.DeviceFullyConnectedSource.Task;

        return sensor;
    }


    public List<IBluetoothSensor> GetAllSensorsWithStatus(ConnectionStatus status)
    {
        return this.GetAllSensors().Where(s => s.ConnectionStatus == status).ToList();
    }

    public IBluetoothSensor GetSensorWithId(Guid id)
    {
        return this.GetAllSensors().Find(s => s.ID.Equals(id));
    }

    public void Scan(Action<List<IBluetoothSensor>> sensorsAction)
    {
        // A fresh scan drops disconnected and disconnecting sensors; connected and connecting ones
        // stay listed.
        this.foundSensorsList.RemoveAll(x => x.ConnectionStatus is ConnectionStatus.Disconnected or ConnectionStatus.Disconnecting);

        this.StartScan(sensorsAction);
    }

    public void ResumeScan(Action<List<IBluetoothSensor>> sensorsAction)
    {
        // Don't clear out sensors, keep in memory and recheck periodically
        this.StartScan(sensorsAction);
    }

    /// <summary>
    /// The listener is stored and given the current list before the timer and scan start, so the
    /// caller sees sensors already known at once. Each call restarts the timer.
    /// </summary>
    private void StartScan(Action<List<IBluetoothSensor>> sensorsAction)
    {
        this.sensorsAction = sensorsAction;
        sensorsAction(this.GetAllSensors());
        this.scanConfig = new ScanConfig
        {
            ScanType = BleScanType.LowLatency
        };

        this.StartRemoveSensorsTimer();
        this.ScanSensors();
    }

    // Remove sensors that we haven't seen
    private void StartRemoveSensorsTimer()
    {
        // Disposing first keeps at most one pending tick.
        this.removeSensorsTimer?.Dispose();

        // A single tick after one second; CheckLastFound re-arms it, so the check repeats every
        // second on the main thread until StopScan disposes it or the adapter stops scanning.
        var observable = Observable.Timer(TimeSpan.FromSeconds(1), this.mainThreadScheduler);
        this.removeSensorsTimer = observable.Subscribe(x =>
        {
            this.CheckLastFound();
        });
    }

    /// <summary>
    /// Example: a disconnected sensor last seen at 1,000 ms is kept when now is 11,000 (gap equals
    /// the timeout) and removed when now is 11,001. Sensors that are not Disconnected, or have no
    /// map entry, are never removed here.
    /// </summary>
    private void CheckLastFound()
    {
        // Returns without re-arming the timer, which ends the periodic check.
        if (!this.adapter.IsScanning)
        {
            return;
        }

        var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        var devicesToRemoveLastFound = new List<IBluetoothSensor>();
        foreach (var sensor in this.GetAllSensors())
        {
            if (sensor.ConnectionStatus != ConnectionStatus.Disconnected
                || !this.lastFoundMap.TryGetValue(sensor.ID, out var lastFound)
                || now - lastFound <= LastFoundTimeout)
            {
                continue;
            }

            devicesToRemoveLastFound.Add(sensor);
        }

        // The listener is told only when something was removed.
        if (devicesToRemoveLastFound.Count > 0)
        {
            foreach (var sensor in devicesToRemoveLastFound)
            {
                this.lastFoundMap.TryRemove(sensor.ID, out var _);
                this.foundSensorsList.Remove(sensor);
            }

            this.sensorsAction?.Invoke(this.GetAllSensors());
        }

        this.StartRemoveSensorsTimer();
    }

    /// <summary>
    /// Returns null when the adapter is off, the device is unknown, any step throws, or five polls
    /// fail. Stopping the scan here neither disposes the removal timer nor tells the scanning
    /// listener.
    /// </summary>
    public async Task<IBluetoothSensor> FindSensorById(Guid id, Func<IDevice, IBluetoothSensor> factory)
    {
        if (this.adapter.Status != AdapterStatus.PoweredOn)
        {
            return null;
        }

        if (this.adapter.IsScanning)
        {
            this.adapter.StopScan();
        }

        try
        {
            var device = await this.adapter.GetKnownDevice(id);
            if (device == null)
            {
                return null;
            }

            var sensor = factory(device);
            sensor.Connect();

            // Each of up to five rounds waits for full connection if the device is already
            // connected, then sleeps 2 s; a false result or no connection leads to the next round,
            // so failure takes at least about ten seconds.
            for (int i = 0; i < 5; i++)
            {
                if (device.IsConnected())
                {
                    var success = await sensor.DeviceFullyConnectedSource.Task;
                    if (success)
                    {
                        // Replaces any entry with the same ID so the list holds one sensor per
                        // device.
                        this.foundSensorsList.RemoveAll(s => s.ID.Equals(id));
                        this.foundSensorsList.Add(sensor);
                        return sensor;
                    }
                }

                await Task.Delay(2000);
            }

            sensor.Disconnect();
        }
        catch (Exception)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Does nothing if the adapter is not scanning. Otherwise stops it, ends the removal timer and
    /// clears sensorsAction, so later results reach no listener; the scan subscription stays in
    /// place.
    /// </summary>
    public void StopScan()
    {
        if (!this.adapter.IsScanning)
        {
            return;
        }

        this.adapter.StopScan();
        this.removeSensorsTimer?.Dispose();

        this.scanningAction?.Invoke(false);
        this.sensorsAction = null;
    }

    /// <summary>
    /// Returns early when the adapter is not powered on.
    /// </summary>
    private void ScanSensors()
    {
        if (this.adapter.Status != AdapterStatus.PoweredOn)
        {
            return;
        }

        // Here so that if it is second scan it sets to button
        this.scanningAction?.Invoke(true);

        // break out early so we don't recreate subscription every time Begin is called
        if (this.adapter.IsScanning)
        {
            return;
        }

        // A new subscription starts with an empty map; sensors kept by ResumeScan cannot time out
        // until they advertise again.
        this.lastFoundMap.Clear();
        this.scanSubscription?.Dispose();

        this.scanSubscription = this.adapter.Scan(this.scanConfig)
            .ObserveOn(this.mainThreadScheduler)
            .Subscribe(result =>
            {
                try
                {
                    // Results with no advertisement data, or whose ServiceUuids getter throws
                    // ArgumentException or FormatException, are skipped before classification.
                    if (result.AdvertisementData == null)
                    {
                        return;
                    }

                    _ = result.AdvertisementData.ServiceUuids;
                }
                catch (ArgumentException e)
                {
                    return;
                }
                catch (FormatException e)
                {
                    return;
                }

                // A known device only has its timestamp refreshed and the listener notified; no
                // new sensor object is made.
                if (this.GetAllSensors().Any(s => s.ID == result.Device.Uuid))
                {
                    var epochTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    this.lastFoundMap[result.Device.Uuid] = epochTime;
                    this.sensorsAction?.Invoke(this.GetAllSensors());
                    return;
                }
                else if (this.IsQuickCollectSensor(result))
                {
                    this.logger.Debug("Found QC1");
                    var reader = new QuickCollectSensor(result.Device, this.mainThreadScheduler, this.logger,
                        this.workaroundSettings, result.AdvertisementData.LocalName);
                    this.foundSensorsList.Add(reader);
                    var epochTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    this.lastFoundMap[reader.ID] = epochTime;
                }
                else if (this.IsQuickCollect2Sensor(result))
                {
                    this.logger.Debug("Found QC2");
                    // init depends on mfgr data
                    var reader = new QuickCollect2Sensor(result.Device, this.mainThreadScheduler, this.logger, result.AdvertisementData);
                    this.foundSensorsList.Add(reader);
                    var epochTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    this.lastFoundMap[reader.ID] = epochTime;
                }
                else if (this.IsTLGB20Sensor(result))
                {
                    this.logger.Debug("Found GG");
                    var reader = new TLGB20Sensor(result.Device, this.mainThreadScheduler);
                    this.foundSensorsList.Add(reader);
                    this.lastFoundMap[reader.ID] = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                }

                this.sensorsAction?.Invoke(this.GetAllSensors());
            });
    }

    /// <summary>
    /// Compares case-insensitively by upper-casing both sides; a null or empty UUID list gives
    /// false.
    /// </summary>
    private bool HasService(IScanResult result, string uuidString)
    {
        if (result.AdvertisementData.ServiceUuids == null)
        {
            return false;
        }

        if (result.AdvertisementData.ServiceUuids.Length == 0)
        {
            return false;
        }

        return result.AdvertisementData.ServiceUuids.Select(x => x.ToString().ToUpper()).Contains(uuidString.ToUpper());
    }

    private bool IsTLGB20Sensor(IScanResult result)
    {
        return this.HasService(result, BluetoothConstantsCGG.TLGB20_DATA_SERVICE);
    }

    private bool IsQuickCollectSensor(IScanResult result)
    {
        var mfgData = result.AdvertisementData.ManufacturerData;
        bool checkMfg;
        // The pattern match guards against null or one-byte data before the first two bytes are
        // compared.
        if (mfgData is { Length: > 1 } && mfgData[1] == 0x04 && mfgData[0] == 0x0E)
        {
            checkMfg = true;
        }
        else
        {
            checkMfg = false;
        }

        if (!checkMfg)
        {
            return false;
        }

        // On non-iOS platforms with major version 13 or higher, an advertisement with no service
        // UUIDs is accepted by its device-name prefix; in all other cases the service UUID must be
        // present.
        if (!this.isPlatformiOS && this.platformMajorVersion >= 13)
        {
            if (result.AdvertisementData.ServiceUuids == null || result.AdvertisementData.ServiceUuids.Length == 0)
            {
                return result.Device.Name?.StartsWith("CMDT-") ?? false;
            }
        }

        return this.HasService(result, "3B573694-2F4C-4CE8-ABCE-49A4B318D36E");
    }

    /// <summary>
    /// Needs at least 19 bytes of manufacturer data and three leading bytes that match.
    /// </summary>
    private bool IsQuickCollect2Sensor(IScanResult result)
    {
        var mfgData = result.AdvertisementData.ManufacturerData;
        if (mfgData == null)
        {
            return false;
        }

        if (mfgData.Length < 19)
        {
            return false;
        }

        if (mfgData[1] == 0x0D && mfgData[0] == 0x63)
        {
            return mfgData[2] == 0x51;
        }

        return false;
    }
}
