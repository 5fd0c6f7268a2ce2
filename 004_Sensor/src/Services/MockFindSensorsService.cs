/*
 * Stands in for the Bluetooth discovery service with an in-memory list that a scan fills with one
 * mock TLGB20 sensor. Bluetooth is always reported as on, no QuickCollect sensor is ever found or
 * connected, and the registered listener only gets the scanning flag mirrored to it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Sensors.TLGB20;
namespace Sensor.Services;

public class MockFindSensorsService : IFindSensorsService
{
    /// <summary>
    /// Returned as is by GetAllSensors and handed to listeners, so every caller shares this one
    /// list instance.
    /// </summary>
    private readonly List<IBluetoothSensor> sensorList = new List<IBluetoothSensor>();
    private Action<bool> scanningAction;

    public Task<bool> BluetoothEnabled()
    {
        return Task.FromResult(true);
    }

    public void ResumeScan(Action<List<IBluetoothSensor>> sensorsAction)
    {
        this.scanningAction?.Invoke(true);
        this.IsScanning = true;

        sensorsAction?.Invoke(this.sensorList);
    }

    /// <summary>
    /// Calls the callback once, at once, with PoweredOn and keeps no reference, which is why Unset
    /// has nothing to clear.
    /// </summary>
    public void SetBluetoothStatusChanged(Action<AdapterStatus> incomingStatusChangedAction)
    {
        incomingStatusChangedAction?.Invoke(AdapterStatus.PoweredOn);
    }

    public void UnsetBluetoothStatusChanged(Action<AdapterStatus> incomingStatusChangedAction)
    {

    }

    public bool IsScanning { get; set; }

    /// <summary>
    /// Unlike the real service, does not report the current scanning state when registering.
    /// </summary>
    public void Scanning(Action<bool> scanningAction)
    {
        this.scanningAction = scanningAction;
    }

    public IQuickCollectSensor GetConnectedQuickCollectSensor()
    {
        return null;
    }

    public ValueTask<IQuickCollectSensor> GetFullyConnectedQuickCollectSensor()
    {
        return ValueTask.FromResult<IQuickCollectSensor>(null);
    }

    public List<IBluetoothSensor> GetAllSensors()
    {
        return this.sensorList;
    }

    public IBluetoothSensor GetSensorWithId(Guid id)
    {
        return this.sensorList.Find(s => s.ID.Equals(id));
    }

    public void Scan(Action<List<IBluetoothSensor>> sensorsAction)
    {
        this.scanningAction?.Invoke(true);
        this.IsScanning = true;
        this.GenerateFakeSensors();

        sensorsAction?.Invoke(this.sensorList);
    }

    public void StopScan()
    {
        this.IsScanning = false;
        this.scanningAction?.Invoke(false);
    }

    /// <summary>
    /// Checking by Name means repeated Scan calls add the mock sensor only once.
    /// </summary>
    private void GenerateFakeSensors()
    {
        var mockGreaseGun = new MockTLGB20Sensor(null);

        if (!this.sensorList.Any(e => e.Name == mockGreaseGun.Name))
        {
            this.sensorList.Add(mockGreaseGun);
        }
    }

    public List<IBluetoothSensor> GetAllSensorsWithStatus(ConnectionStatus status)
    {
        var sensors = this.sensorList;
        return sensors?.Where(s => s.ConnectionStatus == status).ToList();
    }

    public Task<IBluetoothSensor> FindSensorById(Guid id, Func<IDevice, IBluetoothSensor> factory)
    {
        return Task.FromResult<IBluetoothSensor>(null);
    }
}
