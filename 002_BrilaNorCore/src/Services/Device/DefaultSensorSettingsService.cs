/*
 * Converts sensor settings between the device-side QuickCollectDataStatus and the stored
 * QuickCollectSensorSettings, and builds defaults for each measurement type.
 * SaveMeasurementSetting maps a status back to stored values through reverse lookups in the
 * QuickCollectConstants tables and enum descriptions, then saves the result against the route's
 * template. ParseSensorSettings goes the other way through the two TryGetEnumValue helpers. Those
 * helpers throw QuickCollectDataStatusException carrying the offending type and value. The
 * extension in BraretoConfigurationParameterNames turns that exception into a localized message
 * with a label for the type. CreateDefaultDataStatus chains CreateDefaultSettings into
 * ParseSensorSettings.
 */
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Utils;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;
using static Sensor.Sensors.QuickCollect.QuickCollectConstants;

namespace BrilaNor.Core.Services.Device;

public static class BraretoConfigurationParameterNames
{
    /// <summary>
    /// The message combines the parameter label, the invalid value (null stays null) and the
    /// measurement type text.
    /// </summary>
    public static XString GetMessageWithBraretoParamaterName(this QuickCollectDataStatusException e, Models.SQLite.MeasurementType measurementType)
    {
        return TK.Points.SensorSettingsErrorMessage(GetBraretoParameterName(e.InvalidParameterType), e.InvalidParameterValue?.ToString(), measurementType.ToXString());
    }

    /// <summary>
    /// Only five types have a localized label. Any other type, such as WindowType, falls back to
    /// its own type name as a literal.
    /// </summary>
    private static XString GetBraretoParameterName(Type t)
    {
        if (t == typeof(SampleRate)) return TK.Points.BraretoConfigurationNames.BraretoConfigLabelFmax;
        if (t == typeof(SampleAmount)) return TK.Points.BraretoConfigurationNames.BraretoConfigLabelNrOfLines;
        if (t == typeof(ViewSignal)) return TK.Points.BraretoConfigurationNames.BraretoConfigLabelViewSignal;
        if (t == typeof(DetectionType)) return TK.Points.BraretoConfigurationNames.BraretoConfigLabelDetectionType;
        if (t == typeof(HighPassFilter)) return TK.Points.BraretoConfigurationNames.BraretoConfigLabelHighPassFilter;
        return XString.Literal(t.Name);
    }
}

public partial class DefaultSensorSettingsService(SQLite.ISQLiteSensorSettingsRepository sensorSettingsRepository, SQLite.ISQLiteRoutesRepository routesRepository) : ISensorSettingsService
{
    private SQLite.ISQLiteSensorSettingsRepository sensorSettingsRepository = sensorSettingsRepository;
    private readonly SQLite.ISQLiteRoutesRepository routesRepository = routesRepository;

    /// <summary>
    /// Loads the stored settings for the point and route, or starts a new object, and overwrites
    /// each mapped field from the device status.
    /// </summary>
    public async Task<bool> SaveMeasurementSetting(string measurementId, string? hierarchyId, string? routeId, QuickCollectDataStatus qcSensorData)
    {
        var persistedSettings = await sensorSettingsRepository.GetByPointId(hierarchyId, routeId) ?? new QuickCollectSensorSettings();

        // PointId is set to the hierarchy id, and MeasurementId is replaced by the latest
        // measurement.
        persistedSettings.PointId = hierarchyId;
        persistedSettings.MeasurementId = measurementId;

        // This is a reverse lookup from the device value to the table key. If nothing matches, the
        // key type's default is stored, for example false for the ICP flag. If several keys share
        // a value, the first in enumeration order wins.
        persistedSettings.SampleRate = QuickCollectConstants.SAMPLE_RATES_VALUES.FirstOrDefault(x => x.Value == qcSensorData.SampleRate).Key;
        persistedSettings.SampleAmount = QuickCollectConstants.SAMPLE_AMOUNTS_VALUES.FirstOrDefault(x => x.Value == qcSensorData.SampleAmount).Key;
        persistedSettings.EnvelopeSelectionBand = QuickCollectConstants.ENVELOPE_SELECTION_BANDS_VALUES.FirstOrDefault(x => x.Value == qcSensorData.EnvelopeSelectionBand).Key;

        // Enum values are stored as their description strings, which ParseSensorSettings later
        // reads back with GetEnumByDescription.
        persistedSettings.ViewSignal = qcSensorData.ViewSignal.GetEnumDescriptionIfAvailable();
        persistedSettings.YAxisUnit = qcSensorData.YAxisUnit.GetEnumDescriptionIfAvailable();
        persistedSettings.XAxisUnit = qcSensorData.XAxisUnit.GetEnumDescriptionIfAvailable();
        persistedSettings.YAxisDisplay = qcSensorData.YAxisDisplay.GetEnumDescriptionIfAvailable();

        persistedSettings.InputRange = QuickCollectConstants.INPUT_RANGE_VALUES.FirstOrDefault(x => x.Value == qcSensorData.InputRange).Key;

        var externalSensorUnit = QuickCollectConstants.EXTERNAL_SENSOR_ENGINEERING_UNITS_VALUES.FirstOrDefault(x => x.Value == qcSensorData.ExternalSensorUnit).Key;
        var externalSensorSensitivity = QuickCollectConstants.EXTERNAL_SENSOR_SENSITIVITY_VALUES.FirstOrDefault(x => x.Value == qcSensorData.ExternalSensorSensitivity).Key;
        var externalSensorICP = QuickCollectConstants.EXTERNAL_SENSOR_ICP_VALUES.FirstOrDefault(x => x.Value == qcSensorData.ExternalSensorICP).Key;

        // ExternalSensorUsage is not written here, so a stored row keeps its value and a new
        // object keeps the property's initial value.
        persistedSettings.ExternalSensorUnit = externalSensorUnit;
        persistedSettings.ExternalSensorSensitivity = externalSensorSensitivity;
        persistedSettings.ExternalSensorICP = externalSensorICP;

        persistedSettings.DetectionType = qcSensorData.DetectionType.GetEnumDescriptionIfAvailable();
        persistedSettings.HighPassFilter = QuickCollectConstants.HIGH_PASS_FILTER_VALUES.FirstOrDefault(x => x.Value == qcSensorData.HighPassFilter).Key;

        persistedSettings.WindowType = qcSensorData.WindowType.GetEnumDescriptionIfAvailable();
        persistedSettings.Temperature = qcSensorData.Temperature.GetEnumDescriptionIfAvailable();

        // The method always returns true. A failure surfaces only as an exception from the
        // repository.
        // Settings belong to the template the route was made from, as GetByPointId reads them.
        var routeTemplateId = routeId == null ? null : (await routesRepository.GetRouteById(new SQLite.RouteId(routeId)))?.TemplateId;
        // When routeId is null, or the route is not found, the template id passed is null.
        await sensorSettingsRepository.AddOrUpdate(persistedSettings, routeTemplateId);
        return true;
    }

    public Task<QuickCollectSensorSettings?> GetByPointId(string pointId, string? routeId) => sensorSettingsRepository.GetByPointId(pointId, routeId);

    public Task<QuickCollectSensorSettings?> GetByMeasurementId(string measurementId) => sensorSettingsRepository.GetByMeasurementId(measurementId);

    /// <summary>
    /// Starts from values shared by all types, then sets the sample rate, line count, Y unit,
    /// detection and filter for each type. Any type other than the four listed, Temperature
    /// included, throws ArgumentException.
    /// </summary>
    public static QuickCollectSensorSettings CreateDefaultSettings(Models.SQLite.MeasurementType measurementType, string? pointId = null, string? measurementId = null)
    {
        var qcSettings = new QuickCollectSensorSettings
        {
            PointId = pointId,
            ViewSignal = ViewSignal.SPECTRUM.GetEnumDescriptionIfAvailable(),
            XAxisUnit = X_AxisUnits.X_AXIS_CPM.GetEnumDescriptionIfAvailable(),
            YAxisDisplay = Y_AxisDisplay.DISPLAY_ABSOLUTE.GetEnumDescriptionIfAvailable(),
            InputRange = 100,
            WindowType = WindowType.WINDOW_HANNING.GetEnumDescriptionIfAvailable(),
            Temperature = TemperatureType.TEMPERATURE_CELSIUS.GetEnumDescriptionIfAvailable(),

            ExternalSensorUnit = ExternalSensorUnits.UNIT_G.GetEnumDescriptionIfAvailable(),
            ExternalSensorSensitivity = 100,
            ExternalSensorICP = true,

            EnvelopeSelectionBand = 3,
            ExternalSensorUsage = ExternalSensorUsage.EXTERNAL_SENSOR_ACCESSIBLE.GetEnumDescriptionIfAvailable(),
            MeasurementId = measurementId,

        };

        // Acceleration and Velocity share 2560/4096 and peak detection but differ in Y unit and
        // high-pass filter (2 versus 10). Both envelope types use 5120 with no filter and differ
        // only in band (2 or 3). That band overrides the shared 3.
        switch (measurementType)
        {
            case Models.SQLite.MeasurementType.Acceleration:
                qcSettings.SampleRate = 2560;
                qcSettings.SampleAmount = 4096;
                qcSettings.YAxisUnit = Y_AxisUnits.Y_AXIS_G.GetEnumDescriptionIfAvailable();
                qcSettings.DetectionType = DetectionType.DETECTION_PEAK.GetEnumDescriptionIfAvailable();
                qcSettings.HighPassFilter = 2;
                return qcSettings;
            case Models.SQLite.MeasurementType.Velocity:
                qcSettings.SampleRate = 2560;
                qcSettings.SampleAmount = 4096;
                qcSettings.YAxisUnit = Y_AxisUnits.Y_AXIS_IPS.GetEnumDescriptionIfAvailable();
                qcSettings.DetectionType = DetectionType.DETECTION_PEAK.GetEnumDescriptionIfAvailable();
                qcSettings.HighPassFilter = 10;
                return qcSettings;
            case Models.SQLite.MeasurementType.Envelope2:
                qcSettings.SampleRate = 5120;
                qcSettings.SampleAmount = 4096;
                qcSettings.DetectionType = DetectionType.DETECTION_ENVELOPE.GetEnumDescriptionIfAvailable();
                qcSettings.HighPassFilter = 0;
                qcSettings.YAxisUnit = Y_AxisUnits.Y_AXIS_GSE.GetEnumDescriptionIfAvailable();
                qcSettings.EnvelopeSelectionBand = 2;
                return qcSettings;
            case Models.SQLite.MeasurementType.Envelope3:
                qcSettings.SampleRate = 5120;
                qcSettings.SampleAmount = 4096;
                qcSettings.DetectionType = DetectionType.DETECTION_ENVELOPE.GetEnumDescriptionIfAvailable();
                qcSettings.HighPassFilter = 0;
                qcSettings.YAxisUnit = Y_AxisUnits.Y_AXIS_GSE.GetEnumDescriptionIfAvailable();
                qcSettings.EnvelopeSelectionBand = 3;
                return qcSettings;
            default:
                throw new ArgumentException($"Invalid measurement type: {measurementType}");
        }
    }

    /// <summary>
    /// Because CreateDefaultSettings accepts only the four vibration types, this throws for
    /// Temperature even though ParseSensorSettings handles Temperature.
    /// </summary>
    public static QuickCollectDataStatus CreateDefaultDataStatus(Models.SQLite.MeasurementType measurementType)
    {
        var settings = CreateDefaultSettings(measurementType);
        return ParseSensorSettings(settings, measurementType);
    }

    /// <summary>
    /// If the type is null, or is one the switch doesn't list, the result is a new status with no
    /// fields set. Temperature fills only the Temperature field.
    /// </summary>
    public static QuickCollectDataStatus ParseSensorSettings(QuickCollectSensorSettings settings, Models.SQLite.MeasurementType? measurementType)
    {
        var ret = new QuickCollectDataStatus();

        if (measurementType == null) return ret; // We have no information about the measurement type, so we cannot parse the sensor settings

        switch (measurementType)
        {
            case Models.SQLite.MeasurementType.Acceleration:
            case Models.SQLite.MeasurementType.Velocity:
            case Models.SQLite.MeasurementType.Envelope2:
            case Models.SQLite.MeasurementType.Envelope3:
                // Fields stored as strings map their unknown marker to a fixed default. Numeric
                // fields must appear in their table, or the call throws.
                ret.ExternalSensorUnit = TryGetEnumValue(settings.ExternalSensorUnit, "UNIT_UNKNOWN", ExternalSensorUnits.UNIT_G);
                ret.ExternalSensorSensitivity = TryGetEnumValue(settings.ExternalSensorSensitivity, EXTERNAL_SENSOR_SENSITIVITY_VALUES);
                ret.ExternalSensorICP = TryGetEnumValue(settings.ExternalSensorICP, EXTERNAL_SENSOR_ICP_VALUES);

                ret.InputRange = TryGetEnumValue(settings.InputRange, INPUT_RANGE_VALUES);
                ret.WindowType = TryGetEnumValue(settings.WindowType, "WINDOW_UNKNOWN", WindowType.WINDOW_HANNING);

                ret.XAxisUnit = TryGetEnumValue(settings.XAxisUnit, "X_AXIS_UNKNONW", X_AxisUnits.X_AXIS_CPM);
                ret.YAxisDisplay = TryGetEnumValue(settings.YAxisDisplay, "Y_AXIS_DISPLAY_UNKNOWN", Y_AxisDisplay.DISPLAY_ABSOLUTE);

                ret.SampleRate = TryGetEnumValue(settings.SampleRate, SAMPLE_RATES_VALUES);
                ret.SampleAmount = TryGetEnumValue(settings.SampleAmount, SAMPLE_AMOUNTS_VALUES);
                // A null default means the unknown marker gets no substitute, so it is parsed by
                // description like any other string.
                ret.ViewSignal = TryGetEnumValue<ViewSignal>(settings.ViewSignal, "VIEW_SIGNAL_UNKNOWN", null);

                ret.DetectionType = TryGetEnumValue<DetectionType>(settings.DetectionType, "DETECTION_UNKNOWN", null);
                ret.HighPassFilter = TryGetEnumValue(settings.HighPassFilter, HIGH_PASS_FILTER_VALUES);

                // EnvelopeSelectionBand and YAxisUnit come from the measurement type, not from the
                // stored settings. If a helper returns false, that field keeps the new status's
                // initial value.
                if (TryGetEnvelopeBandFromMeasurementType(measurementType.Value, out var envelopeBand))
                    ret.EnvelopeSelectionBand = envelopeBand;

                if (TryGetYAxisUnitFromMeasurementType(measurementType.Value, out var yAxisUnit))
                    ret.YAxisUnit = yAxisUnit;

                break;
            case Models.SQLite.MeasurementType.Temperature:
                ret.Temperature = TryGetEnumValue(settings.Temperature, "TEMPERATURE_UNKNOWN", TemperatureType.TEMPERATURE_CELSIUS);

                break;
        }
        return ret;
    }

    /// <summary>
    /// Strict table lookup: a missing key throws with the enum type, and GetBraretoParameterName
    /// uses that type to choose the label.
    /// </summary>
    private static EnumType TryGetEnumValue<ValueType, EnumType>(ValueType value, Dictionary<ValueType, EnumType> possibleValues)
    {
        if (!possibleValues.TryGetValue(value, out var enumValue))
            throw new QuickCollectDataStatusException(typeof(EnumType), value);
        else
            return enumValue;
    }

    /// <summary>
    /// The marker comparison is an exact string match. For example, "WINDOW_UNKNOWN" with default
    /// WINDOW_HANNING returns WINDOW_HANNING without parsing.
    /// </summary>
    private static T TryGetEnumValue<T>(string stringValue, string unknownValue, T? defaultValue) where T : struct
    {
        if (stringValue == unknownValue && defaultValue != null) return defaultValue.Value;

        try
        {
            return stringValue.GetEnumByDescription<T>();
        }
        catch (ArgumentException)
        {
            // Converting ArgumentException gives callers the same exception type as a failed table
            // lookup, which GetMessageWithBraretoParamaterName can label.
            throw new QuickCollectDataStatusException(typeof(T), stringValue);
        }
    }
}
