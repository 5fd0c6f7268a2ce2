/*
 * Holds one completed measurement: its request type, FFT and TWF value lists, an overall value and
 * a temperature, all set only at initialization.
 */
using Sensor.Sensors.QuickCollectShared;

namespace Sensor.Sensors.QuickCollect2;

public class QuickCollect2Measurement
{
    public Valyrian2MeasurementRequestType Type { get; init; }
    public List<SensorDataValuePair> FFTValues { get; init; }
    public List<SensorDataValuePair> TWFValues { get; init; }
    public float OverallValue { get; init; }
    public float Temperature { get; init; }
}
