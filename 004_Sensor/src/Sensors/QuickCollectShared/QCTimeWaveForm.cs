namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Defines the Time Wave Form data.
/// </summary>
public class QCTimeWaveForm
{
    /// <summary>
    /// A list of sensor data points in the Time-Domain.
    /// </summary>
    public List<SensorDataValuePair> TWF { get; set; }
}
