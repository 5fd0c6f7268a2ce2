/*
 * Decodes an overall reading frame: floats at offsets 0, 4 and 8 give velocity, ge and
 * temperature, and bit 1 of byte 12 gives overload, so the frame needs at least 13 bytes.
 */
using System;

namespace Sensor.Sensors.QuickCollect.Parsers;

using Sensor.Sensors.QuickCollectShared;

public static class QuickCollectOverallDataParser
{
    public static QuickCollectOverallData Parse(byte[] overallDataBytes)
    {
        var overallData = new QuickCollectOverallData();
        var floatValue = new byte[4];

        Array.Copy(overallDataBytes, 0, floatValue, 0, 4);
        overallData.Velocity = BitConverter.ToSingle(floatValue, 0);

        Array.Copy(overallDataBytes, 4, floatValue, 0, 4);
        overallData.Ge = BitConverter.ToSingle(floatValue, 0);

        Array.Copy(overallDataBytes, 8, floatValue, 0, 4);
        overallData.Temperature = BitConverter.ToSingle(floatValue, 0);

        var b = new byte[1];
        Array.Copy(overallDataBytes, 12, b, 0, 1);

        // Only mask 0x02 counts: a byte of 0x03 gives true, while 0x01 gives false.
        overallData.Overload = Convert.ToBoolean(b[0] & 0x02);
        return overallData;
    }
}
