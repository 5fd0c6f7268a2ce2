using Sensor.Sensors.QuickCollect2.Parsers;

namespace Sensor.Sensors.QuickCollect2;

/// <summary>
/// These are byte-backed, so each value fits in a single byte of a request.
/// </summary>
public enum Valyrian2MeasurementRequestType : byte
{
    /// <summary>
    /// The numeric values are explicit, so changing them changes what is sent for each request
    /// type.
    /// </summary>
    Acceleration=0,
    Velocity=1,
    Envelope2=2,
    Envelope3=3
}
/// <summary>
/// Added type to make it easier to interpret completed data
/// </summary>
internal enum CompletedDataType
{
    Spectrum,
    Overall,
    Twf
}
