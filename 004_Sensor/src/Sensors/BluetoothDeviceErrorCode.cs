/*
 * Device error codes with fixed explicit numeric values from 0 to 6.
 */
namespace Sensor.Sensors;

public enum BluetoothDeviceErrorCode
{
    ConnectTimeout = 0,
    DisconnectError = 1,
    CommandResponseTimeout = 2,
    InvalidDataFormat = 3,
    Timeout = 4,
    ConnectionAttemptFailed = 5,
    DeviceNotFound = 6
}
