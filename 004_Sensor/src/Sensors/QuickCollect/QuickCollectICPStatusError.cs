namespace Sensor.Sensors.QuickCollect;

/// <summary>
/// One mismatch between the external sensor setting and the sensor's state: what was expected and
/// what the sensor reported.
/// </summary>
public record QuickCollectICPStatusError(Types Type, object Expected, object Actual)
{
    public static QuickCollectICPStatusError Create(Types type, object expected, object actual) =>
        new(type, expected, actual);
}
