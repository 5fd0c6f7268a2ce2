/*
 * Synchronously adds or updates, removes and lists default Bluetooth sensors, which are returned
 * together as a DefaultSensors object.
 */
using BrilaNor.Core.Models;
using Sensor.Sensors;

namespace BrilaNor.Core.Services
{
    public interface IDefaultSensorsService
    {
        void AddOrUpdateDefaultSensor (IBluetoothSensor sensor);
        DefaultSensors GetDefaultSensors();
        void RemoveDefaultSensor (IBluetoothSensor sensor);
    }
}
