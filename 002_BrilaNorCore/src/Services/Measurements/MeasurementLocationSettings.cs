/*
 * Builds and holds the sensor settings for each point of a measurement location. The helper reads
 * stored settings for each sub-node by route and falls back to defaults for signature points that
 * have a measurement type. It parses the settings into data statuses keyed by point id and derives
 * one external sensor mode for the whole location. MeasurementLocationService reads both back
 * while collecting.
 */
using Sensor.Sensors.QuickCollect;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.ViewHelpers;
using BrilaNor.Core.Services.Device;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Services.Measurements;

public class MeasurementLocationSettings
{
    private readonly Dictionary<string, QuickCollectDataStatus> dataStatuses;
    public QuickCollectConstants.ExternalSensorUsage ExternalSensorUsage { get; }

    public QuickCollectDataStatus GetDataStatus(string pointId)
    {
        // Throws KeyNotFoundException for a point with no entry, such as an all-in-one point
        // without stored settings.
        return dataStatuses[pointId];
    }

    public MeasurementLocationSettings(Dictionary<string, QuickCollectDataStatus> dataStatuses, QuickCollectConstants.ExternalSensorUsage externalSensorUsage)
    {
        this.dataStatuses = dataStatuses;
        ExternalSensorUsage = externalSensorUsage;
    }
}

public static class MeasurementLocationSettingsHelper
{
    public static async Task<MeasurementLocationSettings> GetMeasurementLocationSettings(this ISQLiteSensorSettingsRepository sensorSettingsRepository, MeasurementLocation ml, string routeId)
    {
        var dataStatuses = new Dictionary<string, QuickCollectDataStatus>();
        var externalSensorUsage = false;
        foreach (var multiNode in ml.SubNodes)
        {
            try
            {
                var settings = await sensorSettingsRepository.GetByPointId(multiNode.PointId, routeId);
                // Points with neither stored nor default settings are left out of the dictionary.
                if (settings == null && !TryGetDefaultSensorSettings(multiNode, out settings))
                {
                    continue;
                }

                dataStatuses.Add(multiNode.PointId, DefaultSensorSettingsService.ParseSensorSettings(settings!, multiNode.Node.MeasurementType));
                // A single point set to temperature-only makes the whole location
                // temperature-only. Example: with three points and one of them temperature-only,
                // the result is TemperatureSensorOnly; otherwise it is Polling.
                externalSensorUsage = externalSensorUsage || settings!.ExternalSensorUsageEnumValue == QuickCollectConstants.ExternalSensorUsage.TemperatureSensorOnly;
            }
            catch (QuickCollectDataStatusException e)
            {
                // Tags the exception with the point that failed to parse before rethrowing it.
                e.PointId = multiNode.PointId;
                throw;
            }
        }

        return new MeasurementLocationSettings(dataStatuses, externalSensorUsage ? QuickCollectConstants.ExternalSensorUsage.TemperatureSensorOnly : QuickCollectConstants.ExternalSensorUsage.Polling);
    }

    private static bool TryGetDefaultSensorSettings(MultiNode multiNode, out QuickCollectSensorSettings? settings)
    {
        if (multiNode.IsQuickCollectMeasurement || multiNode.Node.MeasurementType == null)
        {
            settings = null;
            return false;
        }

        settings = DefaultSensorSettingsService.CreateDefaultSettings(measurementType: multiNode.Node.MeasurementType.Value);
        return true;
    }
}
