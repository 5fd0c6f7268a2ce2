/*
 * Downloads routes from the remote routes API into local SQLite storage. SyncRoutes reports
 * progress through UpdateTextAction, fetches the route list and hands it to SaveRoutes. SaveRoutes
 * acknowledges routes in Sent status back to the server, upserts every downloaded route with its
 * point ids, then prunes local routes the download did not include unless they were synced since
 * local midnight.
 */
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Data.Sync
{
    public class RouteSyncManager : IRouteSyncManager
    {
        private readonly IBraretoRoutesApi routesApi;
        private readonly ISQLiteRoutePointRepository routePointsRepository;
        private readonly ISQLiteRoutesRepository routesRepository;
        /// <summary>
        /// Optional progress callback; a null value skips the report.
        /// </summary>
        public Action<XString, bool> UpdateTextAction { get; set; }

        public RouteSyncManager(IBraretoRoutesApi routesApi, ISQLiteRoutePointRepository routePointsRepository, ISQLiteRoutesRepository routesRepository)
        {
            this.routesApi = routesApi;
            this.routePointsRepository = routePointsRepository;
            this.routesRepository = routesRepository;
        }

        public async Task SyncRoutes(List<SyncErrorObject> errors)
        {
            UpdateTextAction?.Invoke(TK.Routes.Downloading, false);

            var remoteRoutes = await routesApi.GetRoutes();
            await SaveRoutes(remoteRoutes);
        }

        private async Task SaveRoutes(List<ApiRoute> remoteRoutes)
        {
            var allLocalRoutes = await routesRepository.GetIdsOfAllRoutesThatComeFromBraretoCentre();
            // ToDictionary throws if the repository returns two routes with the same Id.
            var localRoutesById = allLocalRoutes.ToDictionary(route => route.Id);

            // Passes 40 as the concurrency limit so the status updates for routes still in Sent
            // run in parallel.
            await AsyncUtils.RunWithConcurrency(40, remoteRoutes.Where(route => route.Status == RouteStatusUtil.ToString(RouteStatus.Sent)), async route =>
            {
                await routesApi.SetRouteStatus(route.Id, ApiRouteStatus.RECEIVED);
            });

            // Finally after downloading all routes, delete local routes that weren't downloaded
            foreach (var route in remoteRoutes)
            {
                await UpdateLocalRoute(route);
                // After the loop, the dictionary holds only local routes absent from the download.
                localRoutesById.Remove(route.Id);
            }

            // And those that have finished more than one day ago.
            foreach (var route in localRoutesById.Values)
            {
                // A route synced at 08:00 today survives; one synced at 23:00 yesterday, or never
                // synced (MinValue), is deleted.
                if (route.SyncedAt <= DateTime.MinValue || !FinishedToday(route))
                {
                    await DeleteLocalRoute(route.Id);
                }
            }
        }

        private bool FinishedToday(RouteSlim route)
        {
            // The property pattern also rejects a null route, which then counts as not finished
            // today.
            if (route is { SyncedAt: var syncedAt })
            {
                // True only when the local sync time is later than today's local midnight.
                if (syncedAt.ToLocalTime() > DateTime.Now.Date)
                {
                    return true;
                }
            }

            return false;
        }

        private async Task UpdateLocalRoute(ApiRoute route)
        {
            await routesRepository.AddOrUpdate(new Route
            {
                Id = route.Id,
                Name = route.Name,
                TemplateId = route.ExternalTaskID,
                DueDate = route.DueDate,
                Status = RouteStatusUtil.TryParse(route.Status, out var status) ? status : RouteStatus.Unknown,
                IsNew = true,
            });

            // A null list keeps the existing point ids; an empty list clears them.
            if (route.PointIds != null)
            {
                await routePointsRepository.SetRoutePointIds(route.Id, route.PointIds);
            }
        }

        private async Task DeleteLocalRoute(string routeId)
        {
            // Clears the route's point links before removing the route row itself.
            await routePointsRepository.SetRoutePointIds(routeId, Enumerable.Empty<string>());
            await routesRepository.DeleteById(routeId);
        }
    }
}
