using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollectShared;
using Path = System.IO.Path;

namespace Sensor.Services;

public interface IFindSensorsService
{
    public Task<bool> BluetoothEnabled();

    /// <summary>
    /// Scan gets sensor lists through the callback, not through a return value.
    /// </summary>
    public void Scan(Action<List<IBluetoothSensor>> sensorsAction);

    /// <summary>
    /// Resumes scan if it was previously stopped but doesn't clear the list of sensors
    /// so any existing sensors are returned. Non-QuickCollect sensors could theoretically
    /// be there from a previous use (See QRHeadlight's LeftRight), but we assume the
    /// same sensor there is probably the same device.
    /// </summary>
    void ResumeScan(Action<List<IBluetoothSensor>> sensorsAction);

    /// <summary>
    /// Ensures that the sensor with the given ID exists in the service (by calling <c>Scan</c> and waiting)
    /// and then returns it.
    /// </summary>
    public Task<IBluetoothSensor> FindSensorById(Guid id, Func<IDevice, IBluetoothSensor> factory);
    /// <summary>
    /// Registers a callback that reports when scanning starts and stops.
    /// </summary>
    public void Scanning(Action<bool> scanningAction);

    void StopScan();

    /// <summary>
    /// Reads only the sensors already known, without scanning. This differs from FindSensorById.
    /// </summary>
    public IBluetoothSensor GetSensorWithId(Guid id);

    /// <summary>
    /// Pair this with UnsetBluetoothStatusChanged using the same delegate so that it is removed.
    /// </summary>
    public void SetBluetoothStatusChanged(Action<AdapterStatus> adapterStatusAction);

    public void UnsetBluetoothStatusChanged(Action<AdapterStatus> adapterStatusAction);

    public List<IBluetoothSensor> GetAllSensors();
    /// <summary>
    /// This is synchronous, while GetFullyConnectedQuickCollectSensor is awaited.
    /// </summary>
    public IQuickCollectSensor GetConnectedQuickCollectSensor();
    /// <summary>
    /// Get the only connected QuickCollect - probably on the 'Connect a new  sensor'
    /// screen.
    /// </summary>
    /// <returns></returns>
    public ValueTask<IQuickCollectSensor> GetFullyConnectedQuickCollectSensor();
    /// <summary>
    /// Filters the known sensors by their current ConnectionStatus.
    /// </summary>
    public List<IBluetoothSensor> GetAllSensorsWithStatus(ConnectionStatus status);
}
