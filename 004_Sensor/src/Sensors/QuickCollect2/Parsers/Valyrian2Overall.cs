namespace Sensor.Sensors.QuickCollect2.Parsers;

/// <summary>
/// Payload of an overall packet: three little-endian floats, RMS, true peak to peak and
/// temperature.
/// </summary>
public class Valyrian2Overall
{
    public float Rms { get; init; }
    public float TruePeak2Peak { get; init; }
    public float Temperature { get; init; }

    public static Valyrian2Overall Parse(byte[] data) =>
        new()
        {
            Rms = BitConverter.ToSingle(data, 0),
            TruePeak2Peak = BitConverter.ToSingle(data, 4),
            Temperature = BitConverter.ToSingle(data, 8)
        };
}
