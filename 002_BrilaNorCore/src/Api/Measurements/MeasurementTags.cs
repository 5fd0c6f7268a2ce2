using Sensor.Sensors.QuickCollect;

namespace BrilaNor.Core.Api.Measurements
{
    /// <summary>
    /// Context sent with each measurement: app build, collection type ("adhoc" or "route") and
    /// sensor configuration.
    /// </summary>
    public class MeasurementTags
    {
        public string BrilaNorVersion { get; set; }
        public string BrilaNorBuild { get; set; }
        public string BrilaNorPlatform { get; set; }
        public string BrilaNorCollectionType { get; set; }
        public string? RouteId { get; set; }
        public string? SensorSerialNumber { get; set; }
        public string? ConfigurationId { get; set; }
        public string? ConfigurationVersionId { get; set; }
        public bool UsingExtensionSensor { get; set; }
        public QuickCollectConstants.DetectionType? DetectionType { get; set; }
    }
}
