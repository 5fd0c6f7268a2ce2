/*
 * Sends the status of completed routes that have not yet been synced. Prepare picks routes whose
 * progress is at least 1 or that were force-completed, sets the progress total, and returns
 * deferred work. That work splits the routes by IsLocallyCreated: locally created routes are
 * posted as new instances in batches, and the rest get status posts run concurrently. Each route
 * the server accepts gets SyncedAt stamped in UTC and is saved, and its progress is incremented.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Extensions;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.RouteTemplates;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Data.Sync.Upload;

public class RouteStatusUploader : IRouteStatusUploader
{
    private readonly ISQLiteMeasurementRepository measurementRepository;
    private readonly ISQLiteMetadataRepository metadataRepository;
    private readonly IRoutesService routesService;
    private readonly ISQLiteRoutesRepository routesRepository;
    private readonly IRouteTemplateService routeTemplateService;
    private readonly ILogger logger;

    public RouteStatusUploader(
        IRoutesService routesService,
        ISQLiteMeasurementRepository measurementRepository,
        ISQLiteMetadataRepository metadataRepository,
        ISQLiteRoutesRepository routesRepository,
        IRouteTemplateService routeTemplateService,
        ILogger logger
    )
    {
        this.routesService = routesService;
        this.measurementRepository = measurementRepository;
        this.metadataRepository = metadataRepository;
        this.routesRepository = routesRepository;
        this.routeTemplateService = routeTemplateService;
        this.logger = logger;
    }

    public async Task<Func<Task>> Prepare(int batchSize, int concurrency, Progress progress)
    {
        var unsyncedRoutes = await routesRepository.GetUnSyncedRoutes();

        // For example, a route at 0.5 progress that was not force-completed is left for a later
        // run.
        var completedRoutes = unsyncedRoutes
            .Where(route => route.Progress >= 1 || route.IsForceCompleted)
            .ToList();
        progress.ExpectedCount = completedRoutes.Count();

        return async () =>
        {
            // The key is a bool. True sends routes to UploadInstances, and false sends them to
            // UpdateRouteStatus.
            var groupedRoutes = completedRoutes.GroupBy(route => route.IsLocallyCreated);

            foreach (var g in groupedRoutes)
            {
                if (g.Key is true)
                {
                    await UploadInstances(g, batchSize, progress);
                }
                else
                {
                    await UpdateRouteStatus(g, concurrency, progress);
                }
            }
        };
    }

    private async Task UploadInstances(IEnumerable<Route> routes, int batchSize, Progress p)
    {
        var routesToUpload = routes
            .Where(route => route.Status != RouteStatus.Missed)
            .Batch(batchSize);
        
        foreach (var batch in routesToUpload)
        {
            // Only the ids returned as synced are stamped and counted. The other routes in the
            // batch stay unsynced for the next run.
            var syncedRouteIds = await routeTemplateService.PostNewInstances(batch);

            foreach (var route in batch.Where(r => syncedRouteIds.Contains(r.Id)))
            {
                route.SyncedAt = DateTime.UtcNow;
                await routesRepository.AddOrUpdate(route);
                p.Increment();   
            }
        }
    }
    
    private async Task UpdateRouteStatus(IEnumerable<Route> routes, int concurrency, Progress p)
    {
        await AsyncUtils.RunWithConcurrency(concurrency, routes, async route =>
        {
            // A route still marked Received or Sent first gets an IN_PROGRESS post. Its start time
            // comes from the route's first collection timestamp, or the current time if there is
            // none, so the server sees a start before the final status.
            if (IsNotStarted(route))
            {
                var firstTimestamp = await measurementRepository.GetFirstCollectionTimestamp(route.Id);
                await SetInProgress(route, firstTimestamp ?? DateTimeOffset.UtcNow);
            }
            
            // A status with no API mapping is skipped. The route is not marked synced and progress
            // does not move.
            if (!BraretoRoutesApi.TryGetApiStatus(route.Status, out var routeStatus))
            {
                return;
            }
            
            try
            {
                var success = await routesService.PostRouteStatus(route.Id, routeStatus);
                if (success)
                {
                    route.SyncedAt = DateTime.UtcNow;
                    await routesRepository.AddOrUpdate(route);
                    // After a successful status post, the route's synced metadata is deleted
                    // locally.
                    await metadataRepository.DeleteRouteSyncedMetaData(route.Id);
                    p.Increment();
                }
            }
            catch (Exception ex)
            {
                logger
                    .WithParam("routeId", route.Id)
                    .WithParam("routeStatus", route.Status)
                    .Error(ex, "PostRouteStatus failed");
            }
        });
    }

    /// <summary>
    /// On success, only the in-memory status is changed here. It is saved later with the route when
    /// the final status post succeeds. Exceptions are logged and not rethrown, so the caller goes
    /// on with whatever status the route still has.
    /// </summary>
    private async Task SetInProgress(Route route, DateTimeOffset startedTimestamp)
    {
        try
        {
            var success = await routesService.PostRouteStatus(
                route.Id, 
                ApiRouteStatus.IN_PROGRESS, 
                startedTimestamp.ToUnixTimeMilliseconds()
            );
            if (success)
            {
                route.Status = RouteStatus.InProgress;
            }
        }
        catch (Exception ex)
        {
            logger
                .WithParam("routeId", route.Id)
                .WithParam("routeStatus", route.Status)
                .Error(ex, "PostRouteStatus failed");
        }
    }

    /// <summary>
    /// Received and Sent both count as not started.
    /// </summary>
    private bool IsNotStarted(Route route)
    {
        return route.Status == RouteStatus.Received || route.Status == RouteStatus.Sent;
    }
}
