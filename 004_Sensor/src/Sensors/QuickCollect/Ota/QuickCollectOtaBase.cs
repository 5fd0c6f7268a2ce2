namespace Sensor.Sensors.QuickCollect.Ota;

/// <summary>
/// Base of the QuickCollect OTA handlers.
/// </summary>
public abstract class QuickCollectOtaBase
{
    /// <summary>
    /// Progress in percent (0 to 100) and the estimated time left; a struct, so it reads as 0
    /// before the first report.
    /// </summary>
    public struct OtaProgress
    {
        public double Progress { get; set; }
        public TimeSpan RemainingDuration { get; set; }
    }
}
