using Sensor.Sensors.QuickCollect;
using static Sensor.Sensors.QuickCollect.QuickCollectConstants;

namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Stores the current configuration and status of the QuickCollect sensor.
/// </summary>
public class QuickCollectDataStatus
{
    /// <summary>
    /// Returns true if Time Wave Form is currently capturing.
    /// </summary>
    public bool IsTWFCapturing { get; set; }

    /// <summary>
    /// Returns true if the TWF data is ready for retrieving.
    /// </summary>
    public bool IsTWFDataReady { get; set; }

    /// <summary>
    /// Returns true if the AiO FFT data is currently capturing.
    /// </summary>
    public bool IsAiOCapturing { get; set; }

    /// <summary>
    /// Returns true if the AiO data is ready for retrieving.
    /// </summary>
    public bool IsAiODataReady { get; set; }

    /// <summary>
    /// Returns true if the QuickCollect sensor is currently taking measurements.
    /// </summary>
    public bool IsRunModeEnabled { get; set; }

    /// <summary>
    /// This flag and ExternalSensorICPStatus are status fields. Neither is included in the
    /// comparison, diff or logging helpers below.
    /// </summary>
    public bool IsExternalSensorUsed { get; set;}
    #region settings
    public ExternalSensorICPStatus ExternalSensorICPStatus { get; set; }

    /// <summary>
    /// The currently selected Sample Rate.
    /// </summary>
    public SampleRate SampleRate { get; set; }

    /// <summary>
    /// The currently selected Sample amount
    /// </summary>
    public SampleAmount SampleAmount { get; set; }

    /// <summary>
    /// The currently selected sample band
    /// </summary>
    public EnvelopeSelection EnvelopeSelectionBand { get; set; }

    /// <summary>
    /// The view signal option to use (AiO or normal data)
    /// </summary>
    public ViewSignal ViewSignal { get; set; }

    /// <summary>
    /// The Y-axis units option to use (acc or vel)
    /// </summary>
    public Y_AxisUnits YAxisUnit { get; set; }

    /// <summary>
    /// The X-axis units option to use (cpm or Hz).
    /// </summary>
    public X_AxisUnits XAxisUnit { get; set; }

    /// <summary>
    /// Ths Y-axis display option to use (linear or log10).
    /// </summary>
    public Y_AxisDisplay YAxisDisplay { get; set; }

    /// <summary>
    /// The input range to use for internal sensor measurements.
    /// </summary>
    public InputRange InputRange { get; set; }

    /// <summary>
    /// The detection type to use (peak or RMS).
    /// </summary>
    public DetectionType DetectionType { get; set; }

    /// <summary>
    /// The high pass filter selection (enabled or disabled).
    /// </summary>
    public HighPassFilter HighPassFilter { get; set; }

    /// <summary>
    /// The window type to use.
    /// </summary>
    public WindowType WindowType { get; set; }

    /// <summary>
    /// The temperature type to use (C or F).
    /// </summary>
    public TemperatureType Temperature { get; set; }

    /// <summary>
    /// External sensor unit
    /// </summary>
    public ExternalSensorUnits ExternalSensorUnit { get; set; }

    /// <summary>
    /// External sensor sensitivity
    /// </summary>
    public ExternalSensorSensitivity ExternalSensorSensitivity { get; set; }

    /// <summary>
    /// ExternalSensorICP is listed for logging but left out of both SettingsEquals and
    /// SettingsDiffForLogging.
    /// </summary>
    public ExternalSensorIcp ExternalSensorICP { get; set; }

    #endregion

    /// <summary>
    /// Determines if the sensor configuration and settings matches the provided settings.
    /// </summary>
    /// <param name="status">The targeted sensor settings to compare against.</param>
    /// <returns>True if the local sensor settings match the provided settings.</returns>
    public bool SettingsEquals(QuickCollectDataStatus status)
    {
        // Only the twelve display and acquisition settings are compared. IsExternalSensorUsed,
        // ExternalSensorICPStatus and the three external sensor settings (unit, sensitivity, ICP)
        // never affect the result, so two statuses that differ only in external sensor setup count
        // as equal.
        return SampleRate == status.SampleRate &&
               SampleAmount == status.SampleAmount &&
               EnvelopeSelectionBand == status.EnvelopeSelectionBand &&
               ViewSignal == status.ViewSignal &&
               YAxisUnit == status.YAxisUnit &&
               XAxisUnit == status.XAxisUnit &&
               YAxisDisplay == status.YAxisDisplay &&
               InputRange == status.InputRange &&
               DetectionType == status.DetectionType &&
               HighPassFilter == status.HighPassFilter &&
               WindowType == status.WindowType &&
               Temperature == status.Temperature;
    }

    /// <summary>
    /// Retrieves the current QuickCollect sensor settings and creates a list of tuples (key, value) pairs that represent
    /// the settings.
    /// </summary>
    /// <param name="prefix">What the settings pairs should be.</param>
    /// <returns>a list of tuples containing the current sensor settings, ready for logging.</returns>
    public List<(string, string)> SettingsForLogging(string prefix)
    {
        // Keys are the prefix joined with a fixed camelCase suffix, so "qc" gives keys such as
        // "qc.sampleRate". This list also carries the three external sensor settings, which
        // SettingsEquals and SettingsDiffForLogging leave out, so it has fifteen pairs and not
        // twelve.
        return new List<(string, string)>
            {
                (prefix + ".sampleRate", SampleRate.ToString()),
                (prefix + ".sampleAmount", SampleAmount.ToString()),
                (prefix + ".envelopeSelection", EnvelopeSelectionBand.ToString()),
                (prefix + ".viewSignal", ViewSignal.ToString()),
                (prefix + ".yAxisUnit", YAxisUnit.ToString()),
                (prefix + ".xAxisUnit", XAxisUnit.ToString()),
                (prefix + ".yAxisDisplay", YAxisDisplay.ToString()),
                (prefix + ".inputRange", InputRange.ToString()),
                (prefix + ".detectionType", DetectionType.ToString()),
                (prefix + ".highPassFilter", HighPassFilter.ToString()),
                (prefix + ".windowType", WindowType.ToString()),
                (prefix + ".temperature", Temperature.ToString()),
                (prefix + ".externalSensorUnit", ExternalSensorUnit.ToString()),
                (prefix + ".externalSensorSensitivity", ExternalSensorSensitivity.ToString()),
                (prefix + ".externalSensorICP", ExternalSensorICP.ToString()),
                
            };
    }
    /// <summary>
    /// Retrieves the current QuickCollect sensor settings and finds the ones that do not match with the provided sensor
    /// reference. Any non-matches are compiled into a diff string.
    /// </summary>
    /// <param name="status">The sensor "source of truth" to compare against for the diff.</param>
    /// <returns>A diff string containing all the non matches between the local sensor settings and the provided
    /// sensor.</returns>
    public string SettingsDiffForLogging(QuickCollectDataStatus status)
    {
        // Checks run in the same order as SettingsEquals, and each mismatch is appended in that
        // order. The result is empty exactly when SettingsEquals would return true.
        var diff = new List<string>();
        if (SampleRate != status.SampleRate) diff.Add(QuickCollectDataStatus.FormatDiff<SampleRate>(SampleRate, status.SampleRate));
        if (SampleAmount != status.SampleAmount) diff.Add(QuickCollectDataStatus.FormatDiff<SampleAmount>(SampleAmount, status.SampleAmount));
        if (EnvelopeSelectionBand != status.EnvelopeSelectionBand) diff.Add(QuickCollectDataStatus.FormatDiff<EnvelopeSelection>(EnvelopeSelectionBand, status.EnvelopeSelectionBand));
        if (ViewSignal != status.ViewSignal) diff.Add(QuickCollectDataStatus.FormatDiff<ViewSignal>(ViewSignal, status.ViewSignal));
        if (YAxisUnit != status.YAxisUnit) diff.Add(QuickCollectDataStatus.FormatDiff<Y_AxisUnits>(YAxisUnit, status.YAxisUnit));
        if (XAxisUnit != status.XAxisUnit) diff.Add(QuickCollectDataStatus.FormatDiff<X_AxisUnits>(XAxisUnit, status.XAxisUnit));
        if (YAxisDisplay != status.YAxisDisplay) diff.Add(QuickCollectDataStatus.FormatDiff<Y_AxisDisplay>(YAxisDisplay, status.YAxisDisplay));
        if (InputRange != status.InputRange) diff.Add(QuickCollectDataStatus.FormatDiff<InputRange>(InputRange, status.InputRange));
        if (DetectionType != status.DetectionType) diff.Add(QuickCollectDataStatus.FormatDiff<DetectionType>(DetectionType, status.DetectionType));
        if (HighPassFilter != status.HighPassFilter) diff.Add(QuickCollectDataStatus.FormatDiff<HighPassFilter>(HighPassFilter, status.HighPassFilter));
        if (WindowType != status.WindowType) diff.Add(QuickCollectDataStatus.FormatDiff<WindowType>(WindowType, status.WindowType));
        if (Temperature != status.Temperature) diff.Add(QuickCollectDataStatus.FormatDiff<TemperatureType>(Temperature, status.Temperature));
        // Entries are joined with a bare comma and no space, for example "[Hz != Cpm],[Linear !=
        // Log10]". When nothing differs the result is an empty string.
        return String.Join(",", diff);
    }

    /// <summary>
    /// The local value is written first and the expected value second. Values are formatted through
    /// string interpolation, so an enum shows its member name, or its number if the value has no
    /// named member.
    /// </summary>
    internal static string FormatDiff<T>(T current, T expected)
    {
        return $"[{current} != {expected}]";
    }
}
