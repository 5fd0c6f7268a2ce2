namespace Sensor.Sensors;

/// <summary>
/// One command in a sensor's write queue (see ICommandQueue).
/// </summary>
public class SensorCommand
{
}
