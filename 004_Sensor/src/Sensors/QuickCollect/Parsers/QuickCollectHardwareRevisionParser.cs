/*
 * Reads the revision as ASCII decimal text, so the byte "5" gives 5; empty or non-numeric text, or
 * a value over 65535, makes Convert throw.
 */
using System;
using System.Text;

namespace Sensor.Sensors.QuickCollect.Parsers;

public static class QuickCollectHardwareRevisionParser
{
    public static ushort ParseHardwareRevision(byte[] data)
    {
        return Convert.ToUInt16(Encoding.ASCII.GetString(data));
    }
}
