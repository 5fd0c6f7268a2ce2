namespace Sensor.Sensors.QuickCollect;

/// <summary>
/// A stored sensor setting has no matching device value; the type names the setting.
/// </summary>
public class QuickCollectDataStatusException : Exception
{
    public Type InvalidParameterType { get; }
    public object InvalidParameterValue { get; }
    /// <summary>
    /// The point whose settings failed, set by the caller that knows it.
    /// </summary>
    public string PointId { get; set; }

    public QuickCollectDataStatusException(Type invalidParameterType, object invalidParameterValue)
        : base($"Invalid {invalidParameterType.Name}: {invalidParameterValue}")
    {
        InvalidParameterType = invalidParameterType;
        InvalidParameterValue = invalidParameterValue;
    }
}
