namespace Sensor.Sensors.TLGB20.TLGB20Models;

/// <summary>
/// The gun's answer to a command: which command it answers and whether it succeeded.
/// </summary>
public class CommandResponse
{
    public TLGB20Command Response { get; set; }
    public bool Success { get; set; }
}
