using System;
namespace BrilaNor.Core.Utils.CSVGenerator
{
    /// <summary>
    /// CSV header laid out row by row in the format the upload site expects; each row has five
    /// columns.
    /// </summary>
    public static class ARMCSVHeaderTemplate
    {
        // Empty values are required to ensure the upload site works
        // Unit and sensortype is hardcoded in our case
        public static readonly string Template =
@"Date/Time,{0},,,
Application,CtC,,,
,,,,
Unit ID,{1},,,
OVD,{2},,,
,,,,
,,,,
,,,CH1 Units,{3}
,,,,
,,,,
,,,CH1 Y-Axis,Linear
,,,,
,,,,
Sensitivity,23.6,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
Max Freq / Orders,{4},,,
,,,,
,,,,
,,,,
Detection,{5},,,
No. of Lines,{6},,,
Window Type,Hanning,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
Y-axis Units,{7},,,
X-axis Units,Hz,,,
,,,,
,,,,
Sensor Type,Accel (g),,,
,,,,
,,,,
,,,,
,,,,
,,,,
,,,,
RPM,{8},,,
,,,,
Overall,{9},,,
X-Axis,Y-Axis,,,";
    }
}
