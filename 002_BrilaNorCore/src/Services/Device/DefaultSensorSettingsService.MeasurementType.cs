using static Sensor.Sensors.QuickCollect.QuickCollectConstants;

namespace BrilaNor.Core.Services.Device;

/// <summary>
/// The settings that follow from the measurement type alone, as CreateDefaultSettings sets them.
/// </summary>
public partial class DefaultSensorSettingsService
{
    private static T TryGetEnumValue<T>(string stringValue, string unknownValue, T defaultValue) where T : struct
        => TryGetEnumValue<T>(stringValue, unknownValue, (T?)defaultValue);

    private static bool TryGetEnvelopeBandFromMeasurementType(Models.SQLite.MeasurementType measurementType, out EnvelopeSelection band)
    {
        band = default;
        return measurementType switch
        {
            Models.SQLite.MeasurementType.Envelope2 => ENVELOPE_SELECTION_BANDS_VALUES.TryGetValue(2, out band),
            Models.SQLite.MeasurementType.Envelope3 => ENVELOPE_SELECTION_BANDS_VALUES.TryGetValue(3, out band),
            _ => false,
        };
    }

    private static bool TryGetYAxisUnitFromMeasurementType(Models.SQLite.MeasurementType measurementType, out Y_AxisUnits unit)
    {
        Y_AxisUnits? found = measurementType switch
        {
            Models.SQLite.MeasurementType.Acceleration => Y_AxisUnits.Y_AXIS_G,
            Models.SQLite.MeasurementType.Velocity => Y_AxisUnits.Y_AXIS_IPS,
            Models.SQLite.MeasurementType.Envelope2 or Models.SQLite.MeasurementType.Envelope3 => Y_AxisUnits.Y_AXIS_GSE,
            _ => null,
        };
        unit = found.GetValueOrDefault();
        return found.HasValue;
    }
}
