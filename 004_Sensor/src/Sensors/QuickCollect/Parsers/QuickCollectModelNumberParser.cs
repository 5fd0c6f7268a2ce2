/*
 * Maps a hardware revision to a model by exact match: 6 gives CMDT_391_EX, 5 gives CMDT_391, and
 * every other value, including 7 or 0, falls to CMDT_390.
 */
namespace Sensor.Sensors.QuickCollect.Parsers;

using Sensor.Sensors.QuickCollectShared;

public static class QuickCollectModelNumberParser
{
    private const ushort firstCmdt391Revision = 5;
    private const ushort cmdt391exRevision    = 6;

    public static QuickCollectModelNumber FromHardwareRevision(
            ushort revision
    )
    {
        return revision switch
        {
                cmdt391exRevision =>
                        QuickCollectModelNumber.CMDT_391_EX,
                firstCmdt391Revision => QuickCollectModelNumber.CMDT_391,
                _                    => QuickCollectModelNumber.CMDT_390
        };
    }
}
