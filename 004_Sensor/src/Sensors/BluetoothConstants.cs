/*
 * Holds the standard Bluetooth SIG UUID strings for three GATT services and seven characteristics,
 * each a 16-bit assigned number written into the Bluetooth Base UUID.
 */
namespace Sensor.Sensors;

public static class BluetoothConstants
{
    /// <summary>
    /// For example, assigned number 0x180F becomes 0000180F-0000-1000-8000-00805F9B34FB; only the
    /// four hex digits after the leading 0000 differ between these constants.
    /// </summary>
    public const string BATTERY_SERVICE = "0000180F-0000-1000-8000-00805F9B34FB";
    public const string DIS_SERVICE = "0000180A-0000-1000-8000-00805F9B34FB";
    public const string GENERIC_ACCESS_SERVICE = "00001800-0000-1000-8000-00805F9B34FB";
    public const string MANUFACTURER_NAME_CHAR = "00002A29-0000-1000-8000-00805F9B34FB";
    public const string MODEL_NUMBER_CHAR = "00002A24-0000-1000-8000-00805F9B34FB";
    public const string DEVICE_SERIALNR_CHAR = "00002A25-0000-1000-8000-00805F9B34FB";
    public const string DEVICE_FW_REV_CHAR = "00002A26-0000-1000-8000-00805F9B34FB";
    public const string DEVICE_HW_REV_CHAR = "00002A27-0000-1000-8000-00805F9B34FB";
    public const string DEVICE_NAME_CHAR = "00002A00-0000-1000-8000-00805F9B34FB";
    public const string BATTERY_LEVEL_CHAR = "00002A19-0000-1000-8000-00805F9B34FB";
}
