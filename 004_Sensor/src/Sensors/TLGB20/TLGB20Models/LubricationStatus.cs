/*
 * Lubrication stages the gun notifies as one byte, Initialized being zero.
 */
namespace Sensor.Sensors.TLGB20.TLGB20Models;

public enum LubricationStatus
{
    Initialized,
    Ready,
    Lubricating,
    Done
}
