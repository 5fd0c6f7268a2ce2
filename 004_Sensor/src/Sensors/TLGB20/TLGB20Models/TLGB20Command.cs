namespace Sensor.Sensors.TLGB20.TLGB20Models;

/// <summary>
/// Commands the app can send to the grease gun (see ITLGB20Sensor.SendCommand).
/// </summary>
public enum TLGB20Command
{
    GetVoltageAndCurrent,
    GetLubricationStatus,
    SetLubricationTime,
    SetFlashlight,
    StartLubrication,
    StopLubrication,
    FlashlightOpen,
    FlashlightCloseOK,
    Reset,
    Run_Routine,
    Write_Channel_Group_Mapping,
    Set_Active_Channel_Group,
    Write_Acceleration_Mode,
    Write_Min_Deep_Sleep_Logging_Interval,
    Set_Operating_Time_Value,
    Delete_Memory_History
}
