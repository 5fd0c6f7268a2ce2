using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sensor.Sensors.QuickCollect;

/// <summary>
/// Stored measurement settings of one point. Numbers and strings are the keys and descriptions of
/// the QuickCollectConstants tables and enums.
/// </summary>
public class QuickCollectSensorSettings
{
    public string PointId { get; set; }
    public string MeasurementId { get; set; }
    public string ConfigId { get; set; }
    public string VersionId { get; set; }
    public int SampleRate { get; set; }
    public int SampleAmount { get; set; }
    public int EnvelopeSelectionBand { get; set; }
    public string ViewSignal { get; set; }
    public string YAxisUnit { get; set; }
    public string XAxisUnit { get; set; }
    public string YAxisDisplay { get; set; }
    public double InputRange { get; set; }
    public string DetectionType { get; set; }
    public int HighPassFilter { get; set; }
    public string WindowType { get; set; }
    public string Temperature { get; set; }
    public string ExternalSensorUnit { get; set; }
    public int ExternalSensorSensitivity { get; set; }
    public bool ExternalSensorICP { get; set; }
    public string ExternalSensorUsage { get; set; }

    /// <summary>
    /// ExternalSensorUsage read by description; a text that matches none gives the first member.
    /// </summary>
    [JsonIgnore]
    public QuickCollectConstants.ExternalSensorUsage ExternalSensorUsageEnumValue =>
        Enum.GetValues<QuickCollectConstants.ExternalSensorUsage>()
            .FirstOrDefault(usage => usage.GetEnumDescriptionIfAvailable() == ExternalSensorUsage);

    public string ToJson() => JsonSerializer.Serialize(this);

    public static QuickCollectSensorSettings FromJson(string json) => JsonSerializer.Deserialize<QuickCollectSensorSettings>(json);
}
