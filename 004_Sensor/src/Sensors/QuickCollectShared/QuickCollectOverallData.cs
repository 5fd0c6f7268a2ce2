namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Defines the data describing the sensor's overall measurements (acceleration, velocity, and temperature).
/// </summary>
public class QuickCollectOverallData 
{
    /// <summary>
    /// The acceleration reading.
    /// </summary>
    public float Ge { get; set; }

    /// <summary>
    /// The velocity reading.
    /// </summary>
    public float Velocity { get; set; }

    /// <summary>
    /// The temperature reading.
    /// </summary>
    public float Temperature { get; set; }

    /// <summary>
    /// If the ADC has been overloaded at all during the measurement
    /// </summary>
    public bool Overload { get; set; }
}
