namespace Sensor.Sensors;

/// <summary>
/// A sensor failure reported through IBluetoothSensorCallback.OnException.
/// </summary>
public class BluetoothDeviceException : Exception
{
    public BluetoothDeviceErrorCode ErrorCode { get; }

    /// <summary>
    /// Sensor state for the log entry of the failure.
    /// </summary>
    public List<(string, string)> SensorLogParameters { get; init; } = [];

    public BluetoothDeviceException(BluetoothDeviceErrorCode errorCode, string message, Exception innerException = null)
        : base(message, innerException)
    {
        ErrorCode = errorCode;
    }
}
