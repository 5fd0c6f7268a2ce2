/*
 * Four enum values, numbered implicitly from 0 to 3 in declaration order.
 */
namespace Sensor.Sensors.QuickCollect;

public enum Types
{
    SensorModelNumber,
    SensorMode,
    ICPStatus,
    UnexpectedState
}
