namespace Sensor.Sensors;

public enum WriteCommandStatus
{
    /// <summary>
    /// Shows that writes are still in progress, before a final Success, Failed or DidNotRespond.
    /// </summary>
    SendingCommands,
    Success,
    Failed,
    DidNotRespond
}
