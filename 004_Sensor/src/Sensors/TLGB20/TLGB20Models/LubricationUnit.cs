namespace Sensor.Sensors.TLGB20.TLGB20Models;

public enum LubricationUnit
{
    Invalid,
    Gram,
    Oz,
    Cm3
}

public static class LubricationUnitExtensions
{
    /// <summary>
    /// Maps a stored lubricant unit ("gram", "ounce", "cm3") to the gun's unit; anything else is
    /// Invalid.
    /// </summary>
    public static LubricationUnit ToTLGB20Unit(this string unit) =>
        unit switch
        {
            "gram" => LubricationUnit.Gram,
            "ounce" => LubricationUnit.Oz,
            "cm3" => LubricationUnit.Cm3,
            _ => LubricationUnit.Invalid
        };
}
