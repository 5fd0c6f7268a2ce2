/*
 * Gathers received packets for one vibration measurement. Spectrum and TWF packets accumulate in
 * lists alongside an optional overall packet, and the data properties join packet payloads into
 * byte arrays.
 */
using Sensor.Sensors.QuickCollect2.Parsers;

namespace Sensor.Sensors.QuickCollect2;

class Valyrian2VibrationMeasurementData
{
    public List<Valyrian2Packet> Spectrum { get; } = new();
    public List<Valyrian2Packet> Twf { get; } = new();
    public Valyrian2Packet? Overall { get; set; }

    /// <summary>
    /// Returns an empty array until an overall packet is set.
    /// </summary>
    public byte[] OverallData => Overall?.Data ?? Array.Empty<byte>();

    /// <summary>
    /// Concatenates payloads in the order packets were added; an empty list yields an empty array.
    /// </summary>
    public byte[] SpectrumData
        => Spectrum.Aggregate(new List<byte>(), (result, chunk) =>
        {
            result.AddRange(chunk.Data);
            return result;
        }).ToArray();

    public byte[] TwfData 
        => Twf.Aggregate(new List<byte>(), (result, chunk) =>
        {
            result.AddRange(chunk.Data);
            return result;
        }).ToArray();
}
