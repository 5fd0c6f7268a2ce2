/*
 * Saves QuickCollect sensor settings built from a QuickCollectDataStatus for a measurement,
 * hierarchy node and route. The settings can be read back by measurement id.
 */
using BrilaNor.Core.SQLite;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Services.Device
{
    public interface ISensorSettingsService
    {
        Task<bool> SaveMeasurementSetting(string measurementId, string hierarchyId, string routeId, QuickCollectDataStatus qcSensorData);
        Task<QuickCollectSensorSettings> GetByMeasurementId(string measurementId);
    }
}
