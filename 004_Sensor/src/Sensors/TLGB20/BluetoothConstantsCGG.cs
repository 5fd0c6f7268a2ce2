namespace Sensor.Sensors.TLGB20;

/// <summary>
/// Bluetooth identifiers of the TLGB20 grease gun.
/// </summary>
public static class BluetoothConstantsCGG
{
    /// <summary>
    /// The data service the gun advertises; scanning recognises the gun by it.
    /// </summary>
    public const string TLGB20_DATA_SERVICE = "6A1F2C40-3B7E-4D95-9C21-7E5B0D48A3F6";
}
