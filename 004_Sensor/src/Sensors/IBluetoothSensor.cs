using Plugin.BluetoothLE;

namespace Sensor.Sensors;

/// <summary>
/// The common contract of every Bluetooth sensor; the ID is the Bluetooth device UUID.
/// </summary>
public interface IBluetoothSensor
{
    public Guid ID { get; }
    public string Name { get; }
    /// <summary>
    /// Percent; below 0 while unknown.
    /// </summary>
    public int BatteryLevel { get; }
    public ConnectionStatus ConnectionStatus { get; }
    /// <summary>
    /// Completes with true once the sensor is set up after connecting, false when that fails.
    /// </summary>
    public TaskCompletionSource<bool> DeviceFullyConnectedSource { get; }

    public void Connect(IBluetoothSensorCallback callback = null);
    public void Disconnect();
    public void SetCallback(IBluetoothSensorCallback callback);
    public void UnsetCallback(IBluetoothSensorCallback callback);
    public bool IsMeasuring();
    public List<(string, string)> GetSensorParametersForLog(bool verbose);
}
