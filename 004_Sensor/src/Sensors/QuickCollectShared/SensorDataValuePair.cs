/*
 * Holds one X/Y data point and can convert it into a separate Coordinate object with the same
 * values.
 */
namespace Sensor.Sensors.QuickCollectShared;

public class SensorDataValuePair
{
    public double XAxisValue { get; set; }

    public double YAxisValue { get; set;}

    public SensorDataValuePair() {}

    /// <summary>
    /// The first argument, named frequency, becomes XAxisValue; the second becomes YAxisValue.
    /// </summary>
    public SensorDataValuePair(double frequency, double value)
    {
        YAxisValue = value;
        XAxisValue = frequency;
    }

    public Coordinate ToCoordinate(){
        return new Coordinate
        {
            X = (double)XAxisValue,
            Y = (double)YAxisValue
        };
    }
}


public class Coordinate
{
        public double X { get; set; }
        public double Y { get; set; }
}
