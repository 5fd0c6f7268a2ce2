namespace Sensor.Sensors;

public enum WriteCommandStatus
{
    /// <summary>
    /// Shows that writes are still in progress, before a final Ok or Failed.
    /// </summary>
    SendingCommands,
    Ok,
    Failed
}
