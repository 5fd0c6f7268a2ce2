namespace Sensor.Sensors.QuickCollect;

/// <summary>
/// Firmware revisions, serial number, battery, calibration and internal readings from the four
/// diagnostic pages.
/// </summary>
public class QuickCollectDiagnosticData
{
    public int Bgm113Revision { get; set; }
    public int Mk24Revision { get; set; }
    public int SerialNumber { get; set; }
    public int SystemUptime { get; set; }
    public int CalibrationDate { get; set; }
    /// <summary>
    /// Percent.
    /// </summary>
    public int BatteryLevel { get; set; }
    public float BatteryVoltage { get; set; }
    public float AccelerationMultiplier { get; set; }
    public float VelocityMultiplier { get; set; }
    public float EnvelopeMultiplier { get; set; }
    public float Mk24InternalTemp { get; set; }
    public float IrSensorTargetTemp { get; set; }
    public float IrSensorAmbientTemp { get; set; }
    public float MemsX { get; set; }
    public float MemsY { get; set; }
    public float MemsZ { get; set; }
}
