/*
 * Describes, for each TLGB20 command, what kind of payload it takes and the integer bounds of that
 * payload. The constructor chooses these once, with a switch over the command. Only the command
 * stays read-only; Type and the bounds can be changed afterwards.
 */
using Sensor.Sensors.TLGB20;
using Sensor.Sensors.TLGB20.TLGB20Models;

namespace BrilaNor.Core.Presenters;

public class CommandParameters
{
    public enum PayloadType
    {
        None,
        Byte,
        Int,
        Float
    }

    public PayloadType Type { get; set; }
    public int MinValue { get; set; }
    public int MaxValue { get; set; }
    public TLGB20Command Cmd { get; }

    public CommandParameters(TLGB20Command cmd)
    {
        Cmd = cmd;
        // A command not listed here keeps Type at None (the enum's default member) and both bounds
        // at 0. MinValue stays 0 for every case except acceleration mode.
        switch (cmd)
        {
            case TLGB20Command.Reset:
            case TLGB20Command.Run_Routine:
                Type = PayloadType.None;
                break;
            case TLGB20Command.Write_Channel_Group_Mapping:
                Type = PayloadType.Int;
                // 65535, the largest value that fits in an unsigned 16-bit field.
                MaxValue = ushort.MaxValue;
                break;
            case TLGB20Command.Set_Active_Channel_Group:
                Type = PayloadType.Int;
                // 255, the largest value that fits in a single byte.
                MaxValue = byte.MaxValue;
                break;
            case TLGB20Command.Write_Acceleration_Mode:
                Type = PayloadType.Byte;
                MinValue = 1;
                MaxValue = 3;
                break;
            case TLGB20Command.Write_Min_Deep_Sleep_Logging_Interval:
            case TLGB20Command.Set_Operating_Time_Value:
                Type = PayloadType.Float;
                MaxValue = 1000; // Arbitrary max value
                break;
            case TLGB20Command.Delete_Memory_History:
                Type = PayloadType.Int;
                MaxValue = 100;
                break;
        }
    }
}
