namespace Sensor.Sensors.TLGB20;

/// <summary>
/// A data notification of the grease gun.
/// </summary>
public class TLGB20Data
{
    /// <summary>
    /// Amount dispensed so far, in the unit of the lubrication settings.
    /// </summary>
    public double TotalQuantity { get; set; }

    public override string ToString() => $"TotalQuantity: {TotalQuantity}";
}
