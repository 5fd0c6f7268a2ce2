/*
 * Extends IBlobRepository with async storage of QuickCollectSensorSettings. Settings are looked up
 * by point and route or by measurement id, and written together with a route template id. The
 * interface also supports bulk insert-or-replace of SQLiteSensorSettings rows, deletion by route
 * or measurement, and a check for conflicting extension sensor use.
 */
using BrilaNor.Core.Models.SQLite;
using Sensor.Sensors.QuickCollect;

namespace BrilaNor.Core.SQLite
{
	public interface ISQLiteSensorSettingsRepository : IBlobRepository
	{
		Task<QuickCollectSensorSettings> GetByPointId(string pointId, string routeId);
		Task<QuickCollectSensorSettings> GetByMeasurementId(string measurementId);
		Task<bool> AddOrUpdate(QuickCollectSensorSettings settings, string routeTemplateId);
		Task<bool> DeleteByMeasurementId(string id);
		Task DeleteByRouteId(string routeId);
		/// <summary>
		/// Takes the same routeTemplateId as AddOrUpdate, plus a clear flag.
		/// </summary>
		Task InsertOrReplace(IEnumerable<SQLiteSensorSettings> settings, string routeTemplateId, bool clear);
		Task DeleteGhostRouteData();

        Task<bool> HasConflictingExtensionSensorUsage(
			string measurementLocationId, string assetId, string routeId);
	}
}
