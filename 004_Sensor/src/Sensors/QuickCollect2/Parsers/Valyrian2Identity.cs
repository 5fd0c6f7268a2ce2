using System.Text;
using Sensor.Sensors.QuickCollectShared;

namespace Sensor.Sensors.QuickCollect2.Parsers;

/// <summary>
/// The identity a QuickCollect 2 advertises in its manufacturer data (19 bytes, little-endian):
/// company id 0x0D63 @0, 'Q' @2, model @3 (0 CMDT-392, 1 CMDT-392-EX, 2 CMDT-392W3), serial as 8
/// ASCII characters @4, core firmware major/minor/patch @12, radio firmware major/minor/patch @15,
/// battery percent @18 (0xFF unknown).
/// </summary>
public class Valyrian2Identity
{
    public const int Length = 19;

    public QuickCollectModelNumber ModelNumber { get; init; }
    public string Serial { get; init; }
    public string CoreFirmwareRevision { get; init; }
    public string FirmwareRevision { get; init; }
    /// <summary>
    /// Below 0 when the sensor does not advertise it.
    /// </summary>
    public int BatteryLevel { get; init; }

    /// <summary>
    /// Throws ArgumentException for data that is not a QuickCollect 2 identity.
    /// </summary>
    public static Valyrian2Identity Parse(byte[] data)
    {
        if (data is not { Length: >= Length } || data[0] != 0x63 || data[1] != 0x0D || data[2] != 0x51)
        {
            throw new ArgumentException("Manufacturer data is not a QuickCollect 2 identity");
        }

        return new Valyrian2Identity
        {
            ModelNumber = data[3] switch
            {
                0 => QuickCollectModelNumber.CMDT_392,
                1 => QuickCollectModelNumber.CMDT_392_EX,
                2 => QuickCollectModelNumber.CMDT_392W3,
                _ => QuickCollectModelNumber.UNKNOWN
            },
            Serial = Encoding.ASCII.GetString(data, 4, 8).TrimEnd('\0'),
            CoreFirmwareRevision = $"{data[12]}.{data[13]}.{data[14]}",
            FirmwareRevision = $"{data[15]}.{data[16]}.{data[17]}",
            BatteryLevel = data[18] == 0xFF ? -1 : data[18]
        };
    }
}
