/*
 * Stores sensor settings of two kinds in one sensor_settings table: template-level rows, tied to a
 * route template and point with a null MeasurementId, and rows tied to a measurement. DeleteBlob,
 * GetByPointId and clearing in InsertOrReplace touch only template-level rows, while the
 * measurement lookups and DeleteByRouteId touch only measurement-bound rows. Routes reach
 * template-level settings through their externalTaskId, which the queries match against the
 * settings' routeTemplateId. HasConflictingExtensionSensorUsage reads those settings to detect a
 * line-scan usage mixed with another usage at one measurement location.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace BrilaNor.Core.SQLite.Repositories
{
    public class SQLiteSensorSettingsRepository : SQLiteDbRepositoryBase<SQLiteSensorSettings>, ISQLiteSensorSettingsRepository, IBlobRepository
    {
        public SQLiteSensorSettingsRepository(
            ISQLiteDatabaseSourceProvider databaseSourceProvider,
            IObjectFileRepository objectFileRepository,
            ISessionUserService sessionUserService)
            : base(databaseSourceProvider, objectFileRepository, sessionUserService)
        {
        }

        public override async Task Init()
        {
            await Connection.CreateTableAsync<SQLiteSensorSettings>().ConfigureAwait(false);
        }

        /// <summary>
        /// Re-exposes the base class connection as a public property.
        /// </summary>
        public SQLiteAsyncConnection Connection => base.Connection;

        public async Task InsertOrReplace(IEnumerable<SQLiteSensorSettings> settings, string routeTemplateId, bool clear)
        {
            // Use ConfigureAwait to avoid the default behavior for awaits (restoring
            // the original synchronization context), so that all subsequent awaits
            // also run in thread pool threads.
            await Connection.RunInTransactionAsync(t =>
            {
                // Clearing removes only this template's template-level rows, so measurement-bound
                // rows of the same template survive; it runs before the inserts so the new rows
                // are not removed.
                if (clear)
                {
                    t.Table<SQLiteSensorSettings>().Delete(row => row.RouteTemplateId == routeTemplateId && row.MeasurementId == null);
                }

                // The settings are written as given; routeTemplateId is used only for clearing, so
                // rows carrying another template id are still inserted.
                foreach (var setting in settings)
                {
                    t.InsertOrReplace(setting);
                }
            }).ConfigureAwait(false);
        }

        public async Task<bool> AddOrUpdate(QuickCollectSensorSettings settings, string routeTemplateId)
        {
            var data = SQLiteSensorSettings.FromBusinessObject(settings, routeTemplateId);

            var res = await Connection.InsertOrReplaceAsync(data).ConfigureAwait(false);
            // True when the insert-or-replace reported at least one affected row.
            return res > 0;
        }

        public async Task<QuickCollectSensorSettings> GetByMeasurementId(string measurementId)
        {
            var data = await Connection
                .FindWithQueryAsync<SQLiteSensorSettings>("SELECT * FROM sensor_settings WHERE MeasurementId = ?", measurementId)
                .ConfigureAwait(false);
            // FindWithQuery yields the first matching row or null, and a null row gives a null
            // result.
            return data?.BusinessObject;
        }

        public async Task<QuickCollectSensorSettings> GetByPointId(string pointId, string routeId)
        {
            // Maps the route to its template through route.externalTaskId and keeps only the
            // template-level setting for the point.
            var query = """
                SELECT *
                FROM routes route
                JOIN sensor_settings settings ON settings.routeTemplateId = route.externalTaskId
                WHERE settings.pointId = ?
                AND route.id = ?
                AND settings.measurementId IS NULL
            """;

            var data = await Connection
                .FindWithQueryAsync<SQLiteSensorSettings>(query, pointId, routeId)
                .ConfigureAwait(false);

            return data?.BusinessObject;
        }

        public async Task<bool> DeleteByMeasurementId(string measurementId)
        {
            var rowsAffected = await Connection.Table<SQLiteSensorSettings>()                
                .DeleteAsync(row => row.MeasurementId == measurementId).ConfigureAwait(false);

            return rowsAffected > 0;
        }

        public async Task DeleteBlob(string routeTemplateId)
        {
            // Measurement-bound settings of the template are kept.
            await Connection.ExecuteAsync("DELETE FROM sensor_settings WHERE routeTemplateId = ? AND measurementId IS NULL", routeTemplateId).ConfigureAwait(false);
        }

        public async Task DeleteGhostRouteData()
        {
            // Clears the template-level settings saved under the fixed template id
            // AdHocRouteTemplateId.
            await DeleteBlob("AdHocRouteTemplateId").ConfigureAwait(false);
        }

        public async Task<bool> HasConflictingExtensionSensorUsage(string measurementLocationId, string assetId, string routeId)
        {
            // The left join keeps points without settings, which adds null to the distinct usage
            // values.
            var results = await Connection.QueryScalarsAsync<string>(@"
                    select distinct s.externalSensorUsage
                    from routes r
                    join route_points rp on rp.route_id = r.id
                    join hierarchy_nodes n on n.routeTemplateId = r.externalTaskId and n.id = rp.point_id
                    left join sensor_settings s on s.pointId = n.id and s.routeTemplateId = r.externalTaskId
                    where n.locationId = ?
                    and n.parentId = ?
                    and r.id = ?
                    ",
                    measurementLocationId,
                    assetId,
                    routeId
                ).ConfigureAwait(false);

            // True only when the line-scan description appears together with at least one other
            // distinct value: {LineScan, null} gives true, while {LineScan} alone gives false.
            return results.Contains(QuickCollectConstants.GetEnumDescriptionIfAvailable(
                QuickCollectConstants.ExternalSensorUsage.LineScan))
                &&
                results.Count() > 1;
        }

        public async Task DeleteByRouteId(string routeId)
        {
            // Deletes the settings of every measurement recorded on the route; template-level rows
            // are not matched because their measurementId is null.
            await Connection.ExecuteAsync(
                "delete from sensor_settings where measurementId in (select id from measurements where routeId = ?)",
                routeId)
                .ConfigureAwait(false);
        }
    }
}
