/*
 * Keeps the ordered list of point ids for each route as rows in route_points, with Position
 * holding each point's place. SetRoutePointIds replaces a route's whole list, and both getters
 * return it sorted by Position.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteRoutePointRepository(
    ISQLiteDatabaseSourceProvider databaseSourceProvider,
    IObjectFileRepository objectFileRepository,
    ISessionUserService sessionUserService)
    : SQLiteDbRepositoryBase<SQLiteRoutePoint>(databaseSourceProvider, objectFileRepository, sessionUserService),
        ISQLiteRoutePointRepository
{
    public override async Task Init()
    {
        await Connection.CreateTableAsync<SQLiteRoutePoint>().ConfigureAwait(false);
    }

    public Task<List<string>> GetRoutePointIds(string routeId)
    {
        // The raw SQL names route_points, route_id and point_id, which must match the columns
        // SQLiteRoutePoint maps to.
        return Connection.QueryScalarsAsync<string>(
            "SELECT point_id FROM route_points WHERE route_id = ? ORDER BY position", routeId);
    }
    
    public Task<List<SQLiteRoutePoint>> GetRoutePoints(string routeId)
    {
        return Connection.Table<SQLiteRoutePoint>()
            .Where(r => r.RouteId == routeId)
            .OrderBy(r => r.Position)
            .ToListAsync();
    }

    public async Task SetRoutePointIds(string routeId, IEnumerable<string> pointIds)
    {
        // The delete and the insert run in one transaction, so the old list is replaced whole or
        // not at all. Positions follow enumeration order from 0, so ["a","b","c"] gives 0, 1, 2,
        // and duplicate ids are kept as separate rows.
        await Connection.RunInTransactionAsync(t =>
        {
            t.Table<SQLiteRoutePoint>()
                .Delete(row => row.RouteId == routeId);

            t.InsertAll(pointIds.Select((pointId, position) => new SQLiteRoutePoint
            {
                RouteId = routeId,
                PointId = pointId,
                Position = position
            }), runInTransaction: true);
        }).ConfigureAwait(false);
    }


    public async Task DeletePoints(IEnumerable<string> routeIds)
    {
        // Removes the points of every route whose id appears in routeIds.
        await Connection.Table<SQLiteRoutePoint>()
            .DeleteAsync(row => routeIds.Contains(row.RouteId))
            .ConfigureAwait(false);
    }
}
