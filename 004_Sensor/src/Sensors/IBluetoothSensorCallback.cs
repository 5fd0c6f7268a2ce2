/*
 * Callback contract for battery level, connection status and exceptions, each call passing along
 * the sensor that raised it.
 */
using Plugin.BluetoothLE;

namespace Sensor.Sensors;

public interface IBluetoothSensorCallback
{
    void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel);
    void OnConnectionStatus(IBluetoothSensor sensor, ConnectionStatus status);
    void OnException(IBluetoothSensor sensor, BluetoothDeviceException e);
}
