namespace Sensor.Sensors.QuickCollect2.Parsers;

/// <summary>
/// One notification from the Data Transfer characteristic: a 2-byte little-endian identifier
/// (0x5001 for overall values), the request type as path, the request's measurement id, then the
/// payload.
/// </summary>
public class Valyrian2Packet
{
    private const int HeaderLength = 4;

    public Valyrian2PacketHeader Header { get; init; }
    /// <summary>
    /// The Valyrian2MeasurementRequestType the data belongs to.
    /// </summary>
    public byte Path { get; init; }
    public Valyrian2PacketConfig Config { get; init; }
    public byte[] Data { get; init; }

    /// <summary>
    /// Throws ArgumentException for fewer than 4 bytes.
    /// </summary>
    public static Valyrian2Packet Parse(byte[] data)
    {
        if (data.Length < HeaderLength)
        {
            throw new ArgumentException($"Packet of {data.Length} bytes is shorter than its header");
        }

        return new Valyrian2Packet
        {
            Header = new Valyrian2PacketHeader { Identifier = BitConverter.ToUInt16(data, 0) },
            Path = data[2],
            Config = new Valyrian2PacketConfig { MeasurementId = data[3] },
            Data = data[HeaderLength..]
        };
    }
}

public class Valyrian2PacketHeader
{
    public ushort Identifier { get; init; }
}

public class Valyrian2PacketConfig
{
    public byte MeasurementId { get; init; }
}
