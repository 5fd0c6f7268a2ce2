using System.ComponentModel;
using System.Reflection;

namespace Sensor.Sensors.QuickCollect;

/// <summary>
/// QuickCollect setting and status values, the tables from stored setting values to device values,
/// and the description helpers that store enums as text.
/// </summary>
/// <remarks>
/// Enums marked with a bit count are fields of the data status (see QuickCollectDataStatusParser),
/// so their values must fit that many bits. A member without a Description is stored by its name.
/// </remarks>
public static class QuickCollectConstants
{
    public enum OtaStatus
    {
        OtaStatusFinished,
        OtaFileVersionIncorrect,
        OtaErrorTimeout,
        OtaErrorFileChecksumLengthMismatch,
        OtaErrorFileChecksumNotFound,
        OtaErrorRemoteChecksumLengthIncorrect,
        OtaErrorChecksumMismatch,
        OtaStatusFail,
        OtaFibreFail,
        OtaStatusCompleteAsyncImageValidationStarted,
        OtaStatusCompleteSyncImageValidationStarted
    }

    public enum QuickCollectMeasureStatus
    {
        Disconnected,
        Idle,
        Measuring
    }

    public enum ExternalSensorUsage
    {
        [Description("ExternalSensorUsage_DISABLED")]
        Disabled,
        [Description("ExternalSensorUsage_ENABLED")]
        Enabled,
        [Description("ExternalSensorUsage_POLLING")]
        Polling,
        [Description("ExternalSensorUsage_TEMPERATURE_SENSOR_ONLY")]
        TemperatureSensorOnly,
        [Description("ExternalSensorUsage_LINE_SCAN")]
        LineScan,
        EXTERNAL_SENSOR_ACCESSIBLE
    }

    /// <summary>
    /// 3 bits. NotConnectedSensorDisabled is 0, what a sensor without an external input reports.
    /// </summary>
    public enum ExternalSensorICPStatus
    {
        NotConnectedSensorDisabled,
        ConnectedOk,
        NotConnected,
        OpenCircuit,
        CurrentOutOfRange
    }

    /// <summary>
    /// 3 bits.
    /// </summary>
    public enum SampleRate
    {
        e2560Hz,
        e5120Hz
    }

    /// <summary>
    /// 3 bits.
    /// </summary>
    public enum SampleAmount
    {
        e4096
    }

    /// <summary>
    /// 2 bits.
    /// </summary>
    public enum EnvelopeSelection
    {
        eBand2,
        eBand3
    }

    /// <summary>
    /// 2 bits.
    /// </summary>
    public enum ViewSignal
    {
        SPECTRUM
    }

    /// <summary>
    /// 4 bits.
    /// </summary>
    public enum Y_AxisUnits
    {
        Y_AXIS_G,
        Y_AXIS_IPS,
        Y_AXIS_GSE
    }

    /// <summary>
    /// 2 bits.
    /// </summary>
    public enum X_AxisUnits
    {
        HZ,
        X_AXIS_CPM
    }

    /// <summary>
    /// 2 bits.
    /// </summary>
    public enum Y_AxisDisplay
    {
        LINEAR,
        DISPLAY_ABSOLUTE
    }

    /// <summary>
    /// 4 bits.
    /// </summary>
    public enum InputRange
    {
        e100g
    }

    /// <summary>
    /// 3 bits.
    /// </summary>
    public enum DetectionType
    {
        DETECTION_RMS,
        DETECTION_PEAK,
        DETECTION_ENVELOPE
    }

    /// <summary>
    /// 3 bits.
    /// </summary>
    public enum HighPassFilter
    {
        eOFF,
        e2Hz,
        e10Hz
    }

    /// <summary>
    /// 2 bits.
    /// </summary>
    public enum WindowType
    {
        WINDOW_HANNING
    }

    /// <summary>
    /// 2 bits.
    /// </summary>
    public enum TemperatureType
    {
        TEMPERATURE_CELSIUS
    }

    /// <summary>
    /// 4 bits.
    /// </summary>
    public enum ExternalSensorUnits
    {
        UNIT_G
    }

    /// <summary>
    /// 3 bits.
    /// </summary>
    public enum ExternalSensorSensitivity
    {
        e100_mV_EU
    }

    /// <summary>
    /// 1 bit.
    /// </summary>
    public enum ExternalSensorIcp
    {
        eREQUIRED
    }

    // Stored setting value -> device value.
    public static readonly Dictionary<int, SampleRate> SAMPLE_RATES_VALUES = new()
    {
        { 2560, SampleRate.e2560Hz },
        { 5120, SampleRate.e5120Hz }
    };

    public static readonly Dictionary<int, SampleAmount> SAMPLE_AMOUNTS_VALUES = new()
    {
        { 4096, SampleAmount.e4096 }
    };

    public static readonly Dictionary<int, EnvelopeSelection> ENVELOPE_SELECTION_BANDS_VALUES = new()
    {
        { 2, EnvelopeSelection.eBand2 },
        { 3, EnvelopeSelection.eBand3 }
    };

    public static readonly Dictionary<double, InputRange> INPUT_RANGE_VALUES = new()
    {
        { 100, InputRange.e100g }
    };

    /// <summary>
    /// Keys are the descriptions of the values.
    /// </summary>
    public static readonly Dictionary<string, ExternalSensorUnits> EXTERNAL_SENSOR_ENGINEERING_UNITS_VALUES = new()
    {
        { nameof(ExternalSensorUnits.UNIT_G), ExternalSensorUnits.UNIT_G }
    };

    public static readonly Dictionary<int, ExternalSensorSensitivity> EXTERNAL_SENSOR_SENSITIVITY_VALUES = new()
    {
        { 100, ExternalSensorSensitivity.e100_mV_EU }
    };

    public static readonly Dictionary<bool, ExternalSensorIcp> EXTERNAL_SENSOR_ICP_VALUES = new()
    {
        { true, ExternalSensorIcp.eREQUIRED }
    };

    public static readonly Dictionary<int, HighPassFilter> HIGH_PASS_FILTER_VALUES = new()
    {
        { 0, HighPassFilter.eOFF },
        { 2, HighPassFilter.e2Hz },
        { 10, HighPassFilter.e10Hz }
    };

    /// <summary>
    /// The Description of the member, else its name (or its number when it has no member).
    /// </summary>
    public static string GetEnumDescriptionIfAvailable(this Enum value)
    {
        var name = value.ToString();
        return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }

    /// <summary>
    /// The member whose description (see GetEnumDescriptionIfAvailable) is the given text; throws
    /// ArgumentException when there is none.
    /// </summary>
    public static T GetEnumByDescription<T>(this string description) where T : struct
    {
        foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if ((field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name) == description)
            {
                return (T)field.GetValue(null);
            }
        }

        throw new ArgumentException($"No {typeof(T).Name} has the description '{description}'");
    }

    /// <summary>
    /// The spectrum's X unit as sent with a measurement.
    /// </summary>
    public static string DisplayName(this X_AxisUnits unit) =>
        unit switch
        {
            X_AxisUnits.HZ => "Hz",
            X_AxisUnits.X_AXIS_CPM => "CPM",
            _ => unit.ToString()
        };

    /// <summary>
    /// The spectrum's window as sent with a measurement.
    /// </summary>
    public static string DisplayName(this WindowType windowType) =>
        windowType switch
        {
            WindowType.WINDOW_HANNING => "Hanning",
            _ => windowType.ToString()
        };
}
