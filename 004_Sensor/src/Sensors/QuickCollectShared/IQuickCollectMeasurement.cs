namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Marks a result of a QuickCollect measurement.
/// </summary>
public interface IQuickCollectMeasurement
{
}
