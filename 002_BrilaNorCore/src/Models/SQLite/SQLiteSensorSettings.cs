/*
 * Stores QuickCollect sensor settings for one point within one route template and copies them
 * field by field to and from QuickCollectSensorSettings. RouteTemplateId exists only on the row:
 * FromBusinessObject takes it as an argument, and BusinessObject does not carry it back. A setting
 * is persisted only if it has a column here and appears in both mappings; a field left out of
 * either mapping is silently dropped on that direction of the round trip.
 */
using Sensor.Sensors.QuickCollect;
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.SensorSettings)]
    public class SQLiteSensorSettings
    {
        /// <summary>
        /// PointId and RouteTemplateId are indexed together for lookup. With no primary key,
        /// nothing stops two rows for the same pair.
        /// </summary>
        [Indexed]
        public string PointId { get; set; }

        [Indexed]
        public string RouteTemplateId { get; set; }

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

        /// <summary>
        /// Nullable text, unlike the other string settings.
        /// </summary>
        public string? Temperature { get; set; }

        public string? ExternalSensorUnit { get; set; }

        public int ExternalSensorSensitivity { get; set; }

        public bool ExternalSensorICP { get; set; }

        public string ExternalSensorUsage { get; set; }

        /// <summary>
        /// Builds a new settings object on each read.
        /// </summary>
        public QuickCollectSensorSettings BusinessObject
        {
            get
            {
                return new QuickCollectSensorSettings
                {
                    MeasurementId = MeasurementId,
                    ConfigId = ConfigId,
                    VersionId = VersionId,
                    SampleRate = SampleRate,
                    SampleAmount = SampleAmount,
                    EnvelopeSelectionBand = EnvelopeSelectionBand,
                    ViewSignal = ViewSignal,
                    YAxisUnit = YAxisUnit,
                    YAxisDisplay = YAxisDisplay,
                    InputRange = InputRange,
                    DetectionType = DetectionType,
                    HighPassFilter = HighPassFilter,
                    WindowType = WindowType,
                    Temperature = Temperature,
                    ExternalSensorSensitivity = ExternalSensorSensitivity,
                    ExternalSensorICP = ExternalSensorICP,
                    ExternalSensorUnit = ExternalSensorUnit,
                    ExternalSensorUsage = ExternalSensorUsage,
                    PointId = PointId,
                    XAxisUnit = XAxisUnit
                };
            }
        }

        /// <summary>
        /// The row takes routeTemplateId from the caller; every other value is copied from
        /// sensorSettings.
        /// </summary>
        public static SQLiteSensorSettings FromBusinessObject(QuickCollectSensorSettings sensorSettings, string routeTemplateId)
        {
            return new SQLiteSensorSettings
            {
                MeasurementId = sensorSettings.MeasurementId,
                ConfigId = sensorSettings.ConfigId,
                VersionId = sensorSettings.VersionId,
                SampleRate = sensorSettings.SampleRate,
                SampleAmount = sensorSettings.SampleAmount,
                EnvelopeSelectionBand = sensorSettings.EnvelopeSelectionBand,
                ViewSignal = sensorSettings.ViewSignal,
                YAxisUnit = sensorSettings.YAxisUnit,
                YAxisDisplay = sensorSettings.YAxisDisplay,
                InputRange = sensorSettings.InputRange,
                DetectionType = sensorSettings.DetectionType,
                HighPassFilter = sensorSettings.HighPassFilter,
                WindowType = sensorSettings.WindowType,
                Temperature = sensorSettings.Temperature,
                ExternalSensorSensitivity = sensorSettings.ExternalSensorSensitivity,
                ExternalSensorICP = sensorSettings.ExternalSensorICP,
                ExternalSensorUnit = sensorSettings.ExternalSensorUnit,
                ExternalSensorUsage = sensorSettings.ExternalSensorUsage,
                PointId = sensorSettings.PointId,
                XAxisUnit = sensorSettings.XAxisUnit,
                RouteTemplateId = routeTemplateId
            };
        }
    }
}
