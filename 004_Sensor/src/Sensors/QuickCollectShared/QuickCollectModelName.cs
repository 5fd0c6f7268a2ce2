/*
 * Adds a Name extension that maps each listed QuickCollectModelNumber to its display text, e.g.
 * CMDT_391_EX to "CMDT 391-EX".
 */
namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Extend ModelName to QuickCollect
/// </summary>
public static class QuickCollectModelName
{
    public static string Name(this QuickCollectModelNumber modelNumber)
    {
        // Unlisted values, such as an undefined cast, yield an empty string instead of throwing.
        return modelNumber switch
        {
            QuickCollectModelNumber.CMDT_390 => "CMDT 390",
            QuickCollectModelNumber.CMDT_391 => "CMDT 391",
            QuickCollectModelNumber.CMDT_391_EX => "CMDT 391-EX",
            QuickCollectModelNumber.CMDT_392 => "CMDT 392",
            QuickCollectModelNumber.CMDT_392_EX => "CMDT 392-EX",
            _ => "",
        };
    }
}
