/*
 * Finishes overdue routes. For each route it uploads any remaining measurements and compliance
 * statuses, posts the route's status to the server, and deletes the local copy only if that post
 * succeeded. A lock and the cached currentTask make overlapping calls share one run. The run
 * fetches the overdue route ids and hands them to ProgressCounter, passing this manager as its
 * delegate. Routes are processed with bounded concurrency. A failure that escapes the batch is
 * logged and added once to the caller's error list, and the step's progress is reported as
 * complete either way.
 */
using Foundation;
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Data.Sync.Progress;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Data.Sync
{
    public class OverdueRouteSyncManager : IOverdueRouteSyncManager, IProgressCounterDelegate
    {
        /// <summary>
        /// Limit passed to AsyncUtils.RunWithConcurrency for how many routes are completed at once.
        /// </summary>
        private const int RouteConcurrency = 10;
        /// <summary>
        /// Limit handed to both uploaders for each route, on top of the route-level limit.
        /// </summary>
        private const int MeasurementUploadConcurrency = 10;

        public Action<double, bool> ProgressUpdateAction { get; set; }
        public Action<int, double> IncrementProgressAction { get; set; }

        private readonly ILogger logger;
        private readonly ISQLiteRoutesRepository routesRepository;
        private readonly IRoutesService routesService;
        private readonly IMeasurementUploader measurementUploader;
        private readonly IComplianceStatusUploader complianceStatusUploader;

        public OverdueRouteSyncManager(ILogger logger,
                                       ISQLiteRoutesRepository routesRepository,
                                       IRoutesService routesService,
                                       IMeasurementUploader measurementUploader,
                                       IComplianceStatusUploader complianceStatusUploader)
        {
            this.routesRepository = routesRepository;
            this.routesService = routesService;
            this.logger = logger;
            this.measurementUploader = measurementUploader;
            this.complianceStatusUploader = complianceStatusUploader;
        }

        /// <summary>
        /// The run in progress, or the last one. It is read and replaced only inside the lock in
        /// CompleteAllOverdueRoutes.
        /// </summary>
        private Task currentTask;

        /// <summary>
        /// Completes the overdue routes: uploads their remaining measurements, posts the route status to the server
        /// and, when that succeeds, deletes the route locally.
        /// </summary>
        public Task CompleteAllOverdueRoutes(List<SyncErrorObject> syncErrors, int step)
        {
            // A new run starts only when none exists or the previous one has finished. Otherwise
            // the running task is returned, and the new caller's syncErrors and step are ignored.
            lock (this)
            {
                if (currentTask == null || currentTask.IsCompleted)
                {
                    currentTask = CompleteAllOverdueRoutesInternal(syncErrors, step);
                }

                return currentTask;
            }
        }

        private async Task CompleteAllOverdueRoutesInternal(List<SyncErrorObject> syncErrors, int stepOffset)
        {
            // Select is lazy, so the ids are enumerated inside the counter. An exception from the
            // repository query itself is outside the try and reaches the awaiting caller instead
            // of syncErrors.
            var overdueRouteIds = (await routesRepository.GetOverdueRoutesToDelete()).Select(r => r.Id);

            try
            {
                // Any exception from any route ends up here, so several failing routes still
                // produce one SyncErrorObject carrying the first message that surfaced.
                await ProgressCounter.ExecuteWithCounterAsync(stepOffset, overdueRouteIds, CompleteRoutes, this);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error while completing overdue routes");
                syncErrors.Add(new SyncErrorObject { ErrorType = SyncErrorType.CompleteOverdueRoute, Message = ex.Message });
            }

            // Reports the whole step (value 1) at stepOffset after success or failure alike.
            IncrementProgressAction?.Invoke(stepOffset, 1);
        }

        /// <summary>
        /// Receives the route ids and the counter from ProgressCounter. The counter is incremented
        /// once per route that completes without throwing.
        /// </summary>
        private async Task CompleteRoutes(IEnumerable<string> routes, ProgressCounter progressCounter)
        {
            await AsyncUtils.RunWithConcurrency(RouteConcurrency, routes, async routeId =>
            {
                await CompleteRoute(routeId);
                // Skipped when CompleteRoute throws, because the exception leaves the lambda
                // first.
                progressCounter.Increment(1);
            });
        }

        private async Task CompleteRoute(string routeId)
        {
            // Uploads run first, so the status post and the local delete happen only after both
            // upload calls have finished.
            await PostRemainingMeasurements(routeId);

            // The status to post is read from the local repository after the uploads have
            // finished.
            var apiRouteStatus = await routesRepository.GetApiRouteStatus(routeId);
            // When the post fails or throws, the route is kept locally and will be picked up again
            // by a later run.
            if (await SetRemoteRouteStatus(routeId, apiRouteStatus))
            {
                await DeleteLocalRoute(routeId);
            }
        }

        private async Task PostRemainingMeasurements(string routeId)
        {
            // Both uploaders run concurrently. If either throws, WhenAll rethrows and
            // CompleteRoute stops before posting the status.
            await Task.WhenAll(
                measurementUploader.UploadMeasurements(routeId, MeasurementUploadConcurrency, false, null, _ => { }),
                complianceStatusUploader.UploadRouteMeasurements(routeId, MeasurementUploadConcurrency, null)
            );
        }

        /// <summary>
        /// Turns every outcome into a bool: true only when PostRouteStatus returns true. Both a
        /// false result and an exception are logged with the route id and status, and yield false.
        /// </summary>
        private async Task<bool> SetRemoteRouteStatus(string routeId, ApiRouteStatus status)
        {
            var log = logger.WithParam("routeId", routeId).WithParam("routeStatus", status);
            try
            {
                var success = await routesService.PostRouteStatus(routeId, status);
                if (!success)
                {
                    log.Error("Post route status failed");
                }

                return success;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Post route status failed");
            }

            return false;
        }

        /// <summary>
        /// A failed local delete is only logged. It is not added to syncErrors and does not affect
        /// progress.
        /// </summary>
        private async Task DeleteLocalRoute(string routeId)
        {
            var success = await routesService.DeleteLocalRoute(routeId);
            if (!success)
            {
                logger.WithParam("routeId", routeId).Error("Delete local route failed");
            }
        }
    }
}
