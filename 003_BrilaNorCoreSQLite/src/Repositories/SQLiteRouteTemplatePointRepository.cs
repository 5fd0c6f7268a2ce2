/*
 * Keeps the ordered list of point ids that belongs to each route template, one row per point with
 * its zero-based position. SetRouteTemplatePointIds rewrites a template's whole list at once,
 * GetRouteTemplatePoints reads it back in that order, and DeleteRouteTemplatePoints clears the
 * lists of several templates in one call.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.SQLite.Repositories
{
    public class SQLiteRouteTemplatePointRepository : SQLiteDbRepositoryBase<SQLiteRouteTemplatePoint>, ISQLiteRouteTemplatePointRepository
    {
        public SQLiteRouteTemplatePointRepository(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService)
            : base(databaseSourceProvider, objectFileRepository, sessionUserService) { }

        public override async Task Init()
        {
            await Connection.CreateTableAsync<SQLiteRouteTemplatePoint>().ConfigureAwait(false);
        }

        public Task<List<SQLiteRouteTemplatePoint>> GetRouteTemplatePoints(string routeTemplateId)
        {
            // Sorting by Position returns the points in the order they were passed to
            // SetRouteTemplatePointIds.
            return Connection.Table<SQLiteRouteTemplatePoint>()
                .Where(r => r.RouteTemplateId == routeTemplateId)
                .OrderBy(r => r.Position)
                .ToListAsync();
        }

        public Task SetRouteTemplatePointIds(string routeTemplateId, IEnumerable<string> pointIds)
        {
            // Delete and insert run in one transaction, so if inserting fails the delete is rolled
            // back and the old list stays.
            return Connection.RunInTransactionAsync(t =>
            {
                t.Table<SQLiteRouteTemplatePoint>().Delete(row => row.RouteTemplateId == routeTemplateId);

                // The index overload of Select numbers positions from zero: ids [p7, p3] become p7
                // at 0 and p3 at 1; an empty sequence leaves the template with no points.
                t.InsertAll(pointIds.Select((pointId, position) => new SQLiteRouteTemplatePoint
                {
                    RouteTemplateId = routeTemplateId,
                    PointId = pointId,
                    Position = position,
                }));
            });
        }

        public Task DeleteRouteTemplatePoints(IEnumerable<string> routeTemplateIds)
        {
            return Connection.Table<SQLiteRouteTemplatePoint>().DeleteAsync(row => routeTemplateIds.Contains(row.RouteTemplateId));
        }
    }
}
