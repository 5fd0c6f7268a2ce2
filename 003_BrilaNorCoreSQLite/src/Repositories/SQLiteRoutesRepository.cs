/*
 * Keeps routes in a local SQLite table and turns stored rows into business routes, computing each
 * route's progress, status and completion time on read from route points, hierarchy nodes and
 * measurements. Upserts, force completion and the ad hoc saved and synced flags write back through
 * the base class's Connection. GetRoutesFromFilter maps the selected plant nodes to route
 * templates and then to routes, and drops outdated overdue ones using the same rule as
 * GetOverdueRoutesToDelete. Throughout, a SyncedAt of DateTime.MinValue marks a route as not yet
 * synced. The queries rely on the table that Init creates.
 */
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;
using Route = BrilaNor.Core.Models.Route;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteRoutesRepository
    : SQLiteDbRepositoryBase<SQLiteRoute>,
        ISQLiteRoutesRepository
{
    /// <summary>
    /// Invoked only by SetAdHocRouteSaved, after a found route has been updated as saved; nothing
    /// is raised when the id has no row.
    /// </summary>
    public Action? OnAdHocRouteSaved { get; set; }

    public SQLiteRoutesRepository(
        ISQLiteDatabaseSourceProvider provider,
        IObjectFileRepository objectFileRepository,
        ISessionUserService sessionUserService
    )
        : base(provider, objectFileRepository, sessionUserService) { }

    public override async Task Init()
    {
        // sqlite-net creates the table if it does not exist and adds any missing columns of
        // SQLiteRoute.
        await Connection.CreateTableAsync<SQLiteRoute>().ConfigureAwait(false);
    }

    public async Task<bool> AddOrUpdate(Route route)
    {
        // The stored row is read first so that its local flags, IsNew, IsForceCompleted and
        // ForceCompletedAt, are handed to FromBusinessObject. A route counts as new when it has no
        // row yet or its row is still new, so once SetRouteNotNew has run, later upserts pass
        // false.
        var existing = await Connection
            .FindAsync<SQLiteRoute>(route.Id)
            .ConfigureAwait(false);

        var insert = await Connection
            .InsertOrReplaceAsync(
                SQLiteRoute.FromBusinessObject(
                    route,
                    existing == null || existing.IsNew,
                    existing?.IsForceCompleted,
                    existing?.ForceCompletedAt
                )
            )
            .ConfigureAwait(false);
        // InsertOrReplaceAsync returns the number of rows written, so true means the row was
        // stored.
        return insert > 0;
    }

    public async Task<bool> ExistsLocalCompletedRoutes()
    {
        // Candidates are unsynced routes that are not ad hoc. A force-completed route answers at
        // once; otherwise progress is checked route by route.
        var routes = await Connection
            .Table<SQLiteRoute>()
            .Where(r => r.SyncedAt == DateTime.MinValue && r.IsAdHoc == false)
            .ToListAsync()
            .ConfigureAwait(false);

        if (routes.Any(r => r.IsForceCompleted))
        {
            return true;
        }

        foreach (var route in routes)
        {
            // Each call runs a progress query; the loop stops at the first route whose measured
            // share reaches 1.
            var progress = await GetRouteProgress(route.Id).ConfigureAwait(false);
            if (progress >= 1)
            {
                return true;
            }
        }

        return false;
    }

    public async Task<bool> DeleteById(string routeId)
    {
        var delete = await Connection
            .Table<SQLiteRoute>()
            .DeleteAsync(r => r.Id == routeId)
            .ConfigureAwait(false);
        return delete > 0;
    }

    public async Task DeleteMany(IEnumerable<string> routeIds)
    {
        // sqlite-net turns routeIds.Contains into an SQL IN list over the given ids.
        await Connection
            .Table<SQLiteRoute>()
            .DeleteAsync(r => routeIds.Contains(r.Id))
            .ConfigureAwait(false);
    }

    public Task Clear()
    {
        return Connection.DeleteAllAsync<SQLiteRoute>();
    }

    public async Task<List<Route>> GetRoutesFromFilter()
    {
        // The filter service is resolved from the container on every call.
        var filterStorage = CoreIocContainer.Resolve<IFilterStorageService>();
        var selectedPlantIds = await filterStorage.GetSelectedPlantIds().ConfigureAwait(false);

        // One "?" per selected plant id, e.g. three ids give "?,?,?", so the ids are bound as
        // parameters and never spliced into the SQL.
        var plantIdsString = string.Join(",", selectedPlantIds.Select(_ => "?"));

        var distinctTaskIdsQuery = $@"
                SELECT DISTINCT routeTemplateId
                FROM hierarchy_nodes
                WHERE id in ({plantIdsString})
            ";

        // Yields the distinct route template ids of the selected hierarchy nodes; routes refer to
        // a template through externalTaskId.
        var distinctTaskIds = await Connection
            .QueryScalarsAsync<string>(
                distinctTaskIdsQuery,
                selectedPlantIds.Cast<object>().ToArray()
            )
            .ConfigureAwait(false);

        // Second placeholder list, one "?" per template id, for the routes query below.
        var taskIdsToQuery = string.Join(",", distinctTaskIds.Select(_ => "?"));

        var routesQuery = $@"
                SELECT *
                FROM routes
                WHERE externalTaskId in ({taskIdsToQuery})
            ";

        var sqlRoutes = await Connection
            .QueryAsync<SQLiteRoute>(routesQuery, distinctTaskIds.Cast<object>().ToArray())
            .ConfigureAwait(false);

        // Filter out routes that are neither locally created nor ad hoc and are either extended
        // overdue (3+ days) or overdue with a newer route for the same template
        var routesToFilterOut = GetOutdatedOverdueRoutes(sqlRoutes)
            .Where(x => !x.IsLocallyCreated && !x.IsAdHoc)
            .Select(x => x.Id)
            .ToHashSet();

        // Routes are converted one at a time in query order, each conversion running its own
        // progress and timestamp queries.
        var businessRoutes = new List<Route>();
        foreach (var route in sqlRoutes)
        {
            if (!routesToFilterOut.Contains(route.Id))
            {
                businessRoutes.Add(await ToBusinessObject(route).ConfigureAwait(false));
            }
        }

        return businessRoutes;
    }

    public async Task<Route?> GetRouteById(RouteId routeId)
    {
        // Lookup by primary key; a missing id gives null, which is passed on to the caller.
        var sqlRoute = await Connection
            .FindAsync<SQLiteRoute>(routeId.Id)
            .ConfigureAwait(false);

        if (sqlRoute == null)
        {
            return null;
        }

        var route = await ToBusinessObject(sqlRoute).ConfigureAwait(false);
        return route;
    }

    /// <summary>
    /// completedAt is only set for routes that are force completed or fully measured: it takes the
    /// newest measurement time, falls back to ForceCompletedAt when the route has no measurements,
    /// and is DateTime.MinValue for every other route.
    /// </summary>
    private async Task<Route> ToBusinessObject(SQLiteRoute route)
    {
        var routeProgress = await GetRouteProgress(route.Id).ConfigureAwait(false);
        var status = GetRouteStatus(route, routeProgress);
        var completedAt =
            route.IsForceCompleted || routeProgress >= 1
                ? await GetLatestMeasurementTimestamp(route.Id).ConfigureAwait(false)
                    ?? route.ForceCompletedAt
                : DateTime.MinValue;

        var businessRoute = route.BusinessObject(routeProgress, status, completedAt);
        return businessRoute;
    }

    /// <summary>
    /// Progress 0 gives FORCE_COMPLETED when forced, else NOT_STARTED. A partial value such as 2 of
    /// 5 points (0.4) gives INCOMPLETE when forced, else NOT_COMPLETE. Any value of 1 or more gives
    /// COMPLETE whatever the force flag.
    /// </summary>
    private RouteStatus GetRouteStatus(Models.SQLite.SQLiteRoute route, double progress)
    {
        if (progress == 0.0)
        {
            return route.IsForceCompleted ? RouteStatus.FORCE_COMPLETED : RouteStatus.NOT_STARTED;
        }
        if (progress < 1.0)
        {
            return route.IsForceCompleted ? RouteStatus.INCOMPLETE : RouteStatus.NOT_COMPLETE;
        }

        return RouteStatus.COMPLETE;
    }

    /// <summary>
    /// Uses measured progress only and ignores force completion; a route id with no row has
    /// progress 0 and so reports START.
    /// </summary>
    public async Task<ApiRouteStatus> GetApiRouteStatus(string routeId)
    {
        var progress = await GetRouteProgress(routeId).ConfigureAwait(false);
        if (progress == 0f)
            return ApiRouteStatus.START;
        if (progress < 1)
            return ApiRouteStatus.LIVE;
        return ApiRouteStatus.COMPLETE_LIVE;
    }

    private async Task<DateTime?> GetLatestMeasurementTimestamp(string routeId)
    {
        // Newest measurement of the route by TimeStamp; DateTime drops the offset of the
        // DateTimeOffset.
        var latestMeasurement = await Connection
            .Table<SQLiteMeasurement>()
            .Where(row => row.RouteId == routeId)
            .OrderByDescending(row => row.TimeStamp)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // Null when the route has no measurements, which lets ToBusinessObject fall back to
        // ForceCompletedAt.
        return latestMeasurement?.TimeStamp.DateTime;
    }

    /// <summary>
    /// Same calculation as the single-argument overload but limited to points whose
    /// functionalLocationId equals flocId. The arguments must follow the order of the "?" marks:
    /// routeId three times, the template id, flocId, then routeId.
    /// </summary>
    public async Task<double> GetRouteProgress(string routeId, string flocId)
    {
        var sqlRoute = await Connection
            .FindAsync<SQLiteRoute>(routeId)
            .ConfigureAwait(false);

        if (sqlRoute == null)
        {
            return 0;
        }

        // A joined row counts as measured when this route has a measurement on the point itself,
        // on its parent, or on its grandparent when the parent is a measurement_location node.
        // count(1) counts all joined rows and the CASE sum counts those with a match.
        var pointCount = await Connection
            .FindWithQueryAsync<SQLiteRouteProgress>(
                @"
                SELECT
                  count(1) AS pointCount,
                  sum(
                    CASE
                      WHEN m.id IS NOT NULL
                      OR c.id IS NOT NULL
                      OR l.id IS NOT NULL THEN 1
                      ELSE 0
                    END
                  ) AS measurementCount
                FROM
                  route_points rp
                  JOIN hierarchy_nodes n ON n.id = rp.point_id
                  LEFT JOIN measurements m ON m.routeId = ?
                  AND m.pointId = n.id
                  LEFT JOIN measurements c ON c.routeId = ?
                  AND c.pointId = n.parentId
                  LEFT JOIN measurements l ON l.routeId = ?
                  AND l.pointId = (SELECT hn.parentId FROM hierarchy_nodes hn WHERE hn.id = n.parentId AND hn.node_type = 'measurement_location')
                WHERE
                  n.node_type = 'point'
                  AND n.routeTemplateId = ?
                  AND n.functionalLocationId = ?
                  AND n.IsUnsupported = false
                  AND rp.route_id = ?
            ",
                routeId,
                routeId,
                routeId,
                sqlRoute.ExternalTaskID,
                flocId,
                routeId
            )
            .ConfigureAwait(false);
        // No matching rows gives 0 instead of dividing by zero; 3 measured of 4 gives 0.75.
        return pointCount.PointCount == 0
            ? 0
            : (double)pointCount.MeasurementCount / pointCount.PointCount;
    }

    /// <summary>
    /// Takes only supported point nodes of the route's template that are linked to this route in
    /// route_points. An unknown route id returns 0.
    /// </summary>
    public async Task<double> GetRouteProgress(string routeId)
    {
        var route = await Connection
            .FindAsync<SQLiteRoute>(routeId)
            .ConfigureAwait(false);

        if (route == null)
        {
            return 0;
        }

        var pointCount = await Connection
            .FindWithQueryAsync<SQLiteRouteProgress>(
                @"
                SELECT
                    count(1) AS pointCount,
                    sum(
                        CASE
                            WHEN m.id IS NOT NULL
                            OR c.id IS NOT NULL
                            OR l.id IS NOT NULL THEN 1
                            ELSE 0
                        END
                    ) AS measurementCount
                FROM
                    route_points rp
                    JOIN hierarchy_nodes n ON n.id = rp.point_id
                    LEFT JOIN measurements m ON m.pointId = n.id
                    AND m.routeId = ?
                    LEFT JOIN measurements c ON c.pointId = n.parentId
                    AND c.routeId = ?
                    LEFT JOIN measurements l ON l.pointId = (SELECT hn.parentId FROM hierarchy_nodes hn WHERE hn.id = n.parentId AND hn.node_type = 'measurement_location')
                    AND l.routeId = ?
                WHERE
                    n.node_type = 'point'
                    AND n.routeTemplateId = ?
                    AND n.IsUnsupported = false
                    AND rp.route_id = ?
            ",
                routeId,
                routeId,
                routeId,
                route.ExternalTaskID,
                routeId
            )
            .ConfigureAwait(false);
        return pointCount.PointCount == 0
            ? 0
            : (double)pointCount.MeasurementCount / pointCount.PointCount;
    }

    public async Task<List<Route>> GetUnSyncedRoutes()
    {
        // Unsynced routes that are not ad hoc are converted concurrently with Task.WhenAll, which
        // keeps the order of the rows.
        return new List<Route>(
            await Task.WhenAll(
                    (
                        await Connection
                            .Table<SQLiteRoute>()
                            .Where(row =>
                                row.SyncedAt == DateTime.MinValue && row.IsAdHoc == false
                            )
                            .ToListAsync()
                            .ConfigureAwait(false)
                    ).Select(ToBusinessObject)
                )
                .ConfigureAwait(false)
        );
    }

    /// <summary>
    /// Returns slim objects for every row that was neither created locally nor ad hoc.
    /// </summary>
    public async Task<List<RouteSlim>> GetIdsOfAllRoutesThatComeFromBraretoCentre()
    {
        return (
            await Connection
                .Table<SQLiteRoute>()
                .Where(row => row.IsLocallyCreated == false && row.IsAdHoc == false)
                .ToListAsync()
                .ConfigureAwait(false)
        )
            .Select(r => r.SlimBusinessObject())
            .ToList();
    }

    private bool IsRouteOverdue(RouteSlim route)
    {
        // DueDate holds Unix milliseconds and is compared with the current time.
        var dueDate = DateTimeOffset.FromUnixTimeMilliseconds(route.DueDate);
        return DateTimeOffset.Now > dueDate;
    }

    private bool IsRouteExtendedOverdue(RouteSlim route)
    {
        var dueDate = DateTimeOffset.FromUnixTimeMilliseconds(route.DueDate);
        // Extended overdue means more than three days past due: a route due at noon on day 0
        // qualifies after noon on day 3.
        return DateTimeOffset.Now > dueDate.AddDays(3);
    }

    /// <summary>
    /// Picks the latest-due route per template and selects routes that are either extended overdue,
    /// or overdue and not that latest route. Example: a template with routes due Monday and
    /// Wednesday, checked on Thursday, selects Monday's route and keeps Wednesday's route because
    /// it is the latest and under three days late. Each lookup finds a key, since the dictionary is
    /// built from the same list.
    /// </summary>
    private List<RouteSlim> GetOutdatedOverdueRoutes(List<SQLiteRoute> sqlRoutes)
    {
        var routes = sqlRoutes.Select(r => r.SlimBusinessObject()).ToList();

        // Find the latest due date route for each template
        var latestDueDateRouteByTemplateId = routes
            .GroupBy(route => route.TemplateId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderByDescending(route => route.DueDate).First()
            );

        // Filter routes that are overdue and not the latest due date route for their template
        return routes
            .Where(route =>
                IsRouteExtendedOverdue(route)
                || (
                    IsRouteOverdue(route)
                    && latestDueDateRouteByTemplateId.TryGetValue(
                        route.TemplateId,
                        out var latestRoute
                    )
                    && route.Id != latestRoute.Id
                )
            )
            .ToList();
    }

    /// <summary>
    /// Applies the outdated overdue rule to every route that was neither created locally nor ad
    /// hoc, whatever filter is selected.
    /// </summary>
    public async Task<List<RouteSlim>> GetOverdueRoutesToDelete()
    {
        var sqlRoutes = await Connection
            .Table<SQLiteRoute>()
            .Where(row => row.IsLocallyCreated == false && row.IsAdHoc == false)
            .ToListAsync()
            .ConfigureAwait(false);

        return GetOutdatedOverdueRoutes(sqlRoutes);
    }

    public async Task ForceCompleteRoute(string routeId)
    {
        // The find and update run in one transaction; an unknown id changes nothing. The time is
        // stored in UTC.
        await Connection
            .RunInTransactionAsync(t =>
            {
                var route = t.Find<SQLiteRoute>(routeId);
                if (route != null)
                {
                    route.IsForceCompleted = true;
                    route.ForceCompletedAt = DateTime.UtcNow;
                    t.Update(route);
                }
            })
            .ConfigureAwait(false);
    }

    public async Task SetRouteNotNew(string routeId)
    {
        // Clearing IsNew here is kept by later AddOrUpdate calls, which read the stored flag.
        await Connection
            .RunInTransactionAsync(t =>
            {
                var route = t.Find<SQLiteRoute>(routeId);
                if (route != null)
                {
                    route.IsNew = false;
                    t.Update(route);
                }
            })
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Selects unsynced, unforced routes that are not ad hoc; progress is not checked, so fully
    /// measured routes are included.
    /// </summary>
    public async Task<List<RouteSlim>> GetOngoingRoutes()
    {
        return (
            await Connection
                .Table<SQLiteRoute>()
                .Where(row =>
                    row.SyncedAt == DateTime.MinValue
                    && row.IsForceCompleted == false
                    && row.IsAdHoc == false
                )
                .ToListAsync()
                .ConfigureAwait(false)
        )
            .Select(route => route.SlimBusinessObject())
            .ToList();
    }

    public async Task<bool> IsAdHocRoute(RouteId routeId)
    {
        // An unknown id yields an empty list, so FirstOrDefault returns false.
        var isAdHocResult = await Connection
            .QueryScalarsAsync<bool>("SELECT isAdHoc from routes WHERE id = ?", routeId.Id)
            .ConfigureAwait(false);

        return isAdHocResult.FirstOrDefault();
    }

    public async Task<List<string>> GetAdHocRouteIds()
    {
        return await Connection
            .QueryScalarsAsync<string>("SELECT id from routes WHERE isAdHoc = true")
            .ConfigureAwait(false);
    }

    public async Task<List<string>> FilterForAdHocRoutes(IEnumerable<string> routeIds)
    {
        // Keeps only the given ids that belong to ad hoc routes; ids without a row are dropped.
        return (
            await Connection
                .Table<SQLiteRoute>()
                .Where(r => routeIds.Contains(r.Id))
                .Where(r => r.IsAdHoc)
                .ToListAsync()
                .ConfigureAwait(false)
        )
            .Select(a => a.Id)
            .ToList();
    }

    public async Task<List<string>> GetAllUnsyncedAdHocRouteIds()
    {
        // Saved ad hoc routes that are still unsynced, oldest first by created.
        return await Connection
            .QueryScalarsAsync<string>(
                "select id from routes where isAdHoc is true and isSaved is true and syncedAt = ? order by created asc",
                DateTime.MinValue
            )
            .ConfigureAwait(false);
    }

    public Task<List<AdHocRouteStatus>> GetAdHocRouteStatuses(string assetId)
    {
        // Groups the measurements of saved ad hoc routes under the asset, where a point hangs
        // either directly on the asset or on a measurement location whose parent is the asset.
        // uploadComplete is the smallest synced value of the route, so one unsynced measurement
        // makes it false when synced holds 0 or 1. Newest routes come first.
        return Connection.QueryAsync<AdHocRouteStatus>(
            @"
                SELECT
                    route.id routeId,
                    MAX(measurement.measurementTimeStamp) lastMeasurementTimestamp,
                    MIN(measurement.synced) uploadComplete
                FROM
                    measurements measurement
                    JOIN routes route ON route.id = measurement.routeId
                    JOIN adhoc_route_point point ON point.id = measurement.pointId
                    LEFT JOIN adhoc_route_measurement_location ml ON ml.id = point.parentId
                WHERE
                    (point.parentId = ?
                    OR ml.parentId = ?)
                    AND route.isAdHoc IS TRUE
                    AND route.isSaved IS TRUE
                GROUP BY
                    route.id
                ORDER BY
                    lastMeasurementTimestamp DESC",
            assetId,
            assetId
        );
    }

    public async Task<int> GetNumberOfAdHocRoutes(string assetId, IEnumerable<string> mlIds)
    {
        // The asset id comes first, then the measurement location ids; one "?" per value, so an
        // asset with two locations gives "?,?,?".
        var parameters = new List<string> { assetId };
        parameters.AddRange(mlIds);

        var placeholders = string.Join(",", parameters.Select(_ => "?"));

        // Counts distinct saved ad hoc routes with measurements on points directly under any
        // listed parent; DefaultIfEmpty gives 0 when the query returns no rows.
        return (
            await Connection
                .QueryScalarsAsync<int>(
                    @$"
                    SELECT
                        COUNT(DISTINCT route.id)
                    FROM
                        measurements measurement
                        JOIN routes route ON route.id = measurement.routeId
                        JOIN adhoc_route_point point ON point.id = measurement.pointId
                    WHERE
                        point.parentId IN ({placeholders})
                        AND route.isAdHoc IS true
                        AND route.isSaved IS true",
                    parameters.ToArray()
                )
                .ConfigureAwait(false)
        )
            .DefaultIfEmpty(0)
            .FirstOrDefault();
    }

    public async Task SetAdHocRouteSaved(string routeId)
    {
        // Updates without a transaction, and raises OnAdHocRouteSaved only after the update has
        // completed.
        var route = await Connection.FindAsync<SQLiteRoute>(routeId).ConfigureAwait(false);
        if (route != null)
        {
            route.IsSaved = true;
            await Connection.UpdateAsync(route).ConfigureAwait(false);

            OnAdHocRouteSaved?.Invoke();
        }
    }

    public async Task SetAdHocRouteSynced(string routeId, DateTime syncedAt)
    {
        // The given syncedAt is stored as is; any value other than DateTime.MinValue takes the
        // route out of the unsynced queries.
        var route = await Connection.FindAsync<SQLiteRoute>(routeId).ConfigureAwait(false);
        if (route != null)
        {
            route.SyncedAt = syncedAt;
            await Connection.UpdateAsync(route).ConfigureAwait(false);
        }
    }

    public async Task<List<SQLiteRoute>> GetAllRoutes()
    {
        return await Connection.Table<SQLiteRoute>().ToListAsync().ConfigureAwait(false);
    }

    public async Task<List<RouteSlim>> GetOrphanedRoutes()
    {
        // Selects routes whose ExternalTaskId matches the RouteTemplateId of no hierarchy node.
        return (
            await Connection
                .QueryAsync<SQLiteRoute>(
                    @"
                SELECT * FROM routes AS r
                WHERE r.ExternalTaskId NOT IN (
	                SELECT DISTINCT RouteTemplateId FROM hierarchy_nodes
                )"
                )
                .ConfigureAwait(false)
        )
            .Select(r => r.SlimBusinessObject())
            .ToList();
    }

    public async Task<List<RouteSlim>> GetRoutes(string companyId)
    {
        // Returns the routes whose template is referenced by the hierarchy node with the given id.
        return (
            await Connection
                .QueryAsync<SQLiteRoute>(
                    @"
                SELECT r.* FROM routes AS r
                    INNER JOIN hierarchy_nodes AS hn ON hn.RouteTemplateId = r.ExternalTaskId
                WHERE hn.Id = ?",
                    companyId
                )
                .ConfigureAwait(false)
        )
            .Select(r => r.SlimBusinessObject())
            .ToList();
    }

    /// <summary>
    /// Receives the pointCount and measurementCount columns of the progress queries.
    /// </summary>
    private class SQLiteRouteProgress
    {
        public int PointCount { get; set; }
        public int MeasurementCount { get; set; }
    }
}
