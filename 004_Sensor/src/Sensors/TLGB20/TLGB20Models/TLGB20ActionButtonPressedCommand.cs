namespace Sensor.Sensors.TLGB20.TLGB20Models;

/// <summary>
/// Buttons pressed on the grease gun.
/// </summary>
public enum TLGB20ActionButtonPressedCommand
{
    Next
}
