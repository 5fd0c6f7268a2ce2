namespace Sensor.Sensors.QuickCollect;

/// <summary>
/// A measurement stopped because the sensor state does not fit the external sensor setting.
/// </summary>
public class QuickCollectICPException : Exception
{
    public QuickCollectICPStatusError Error { get; set; }

    public QuickCollectICPException(string message) : base(message)
    {
    }
}
