/*
 * Uploads unsynced ad hoc routes in the background when a route is saved, three seconds after app
 * start, or when internet access returns after start. Every trigger goes through UploadRoutes,
 * where an interlocked flag allows one pass at a time. A pass checks connectivity, a ping and the
 * session token. It then repeatedly fetches unsynced route ids, uploads the first route's items
 * and marks that route synced, until none remain or an exception ends the loop. Progress goes
 * through a ProgressGroup into lastUploadStatus and OnUploadProgressChanged. Collected upload
 * failures are deleted or skipped afterwards.
 */
using System.Collections.Concurrent;
using Microsoft.Maui.Networking;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using Foundation;

namespace BrilaNor.Core.Services;

public class AdHocRouteUploadService : IAdHocRouteUploadService
{
    private readonly IMeasurementUploader measurementUploader;
    private readonly ISQLiteRoutesRepository routesRepository;
    private readonly ISQLiteMeasurementRepository measurementRepository;
    private readonly ISQLiteMetadataRepository metadataRepository;
    private readonly IMeasurementService measurementService;
    private readonly IMetaDataService metadataService;
    private readonly IPingApi pingApi;
    private readonly ILogger logger;

    public bool IsUploading { get; private set; }

    public Action<AdHocRouteUploadStatus>? OnUploadProgressChanged { get; set; }
    /// <summary>
    /// Latest progress snapshot. It is reset to null at the start of each pass, so UploadProgress
    /// reports a plain running status until the first progress callback arrives.
    /// </summary>
    private AdHocRouteUploadStatus? lastUploadStatus = null;
    /// <summary>
    /// Is 0 when idle and 1 while a pass runs. It is only changed through Interlocked calls in
    /// UploadRoutes.
    /// </summary>
    private int uploadPassActive;
    /// <summary>
    /// When no upload is running, this returns a non-running status and ignores any stale
    /// lastUploadStatus.
    /// </summary>
    public AdHocRouteUploadStatus UploadProgress =>
        IsUploading ? lastUploadStatus ?? new AdHocRouteUploadStatus(isRunning: true) : new AdHocRouteUploadStatus(isRunning: false);

    public AdHocRouteUploadService(IMeasurementUploader measurementUploader, ISQLiteRoutesRepository routesRepository,
        IMainAppStart mainAppStart, ISQLiteMeasurementRepository measurementRepository,
        ISQLiteMetadataRepository metadataRepository, IMeasurementService measurementService, IMetaDataService metadataService, ILogger logger,
        IPingApi pingApi)
    {
        this.measurementUploader = measurementUploader;
        this.routesRepository = routesRepository;
        this.measurementRepository = measurementRepository;
        this.metadataRepository = metadataRepository;
        this.measurementService = measurementService;
        this.metadataService = metadataService;
        this.logger = logger;
        this.pingApi = pingApi;

        routesRepository.OnAdHocRouteSaved += async () => await UploadRoutes();

        mainAppStart.OnStarted += async () =>
        {
            // A start-up pass waits 3000 ms before uploading.
            await Task.Delay(3000);
            await UploadRoutes();
        };

        Connectivity.ConnectivityChanged += async (sender, args) =>
        {
            // Requires a started app. Before start, the OnStarted handler covers the first upload
            // instead.
            if (args.NetworkAccess == NetworkAccess.Internet && mainAppStart.IsStarted == true)
            {
                await Task.Delay(3000);
                await UploadRoutes();
            }
        };
    }


    /// <summary>
    /// Called by the ProgressGroup each time segment progress changes. It stores and forwards a
    /// status built from the value it receives.
    /// </summary>
    private void OnProgress(double p)
    {
        lastUploadStatus = new AdHocRouteUploadStatus(p);
        OnUploadProgressChanged?.Invoke(lastUploadStatus);
    }

    private async Task UploadRoutes()
    {
        // Sets the flag to 1 only if it was 0. Overlapping triggers return at once and are not
        // queued. Routes saved during a pass are still picked up, because the loop re-reads the
        // unsynced ids on every iteration.
        if (Interlocked.CompareExchange(ref uploadPassActive, 1, 0) != 0)
        {
            return;
        }

        try
        {
            await UploadRoutesOnce();
        }
        finally
        {
            // Runs in finally so that an exception from the pass cannot leave the flag stuck at 1
            // and block every later trigger.
            Interlocked.Exchange(ref uploadPassActive, 0);
        }
    }

    private async Task UploadRoutesOnce()
    {
        // The IsUploading check and the later IsUploading = true are separated by awaits. The
        // guard in UploadRoutes ensures only one trigger at a time reaches this check.
        if (IsUploading || Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return;
        }

        // An unreachable server ends the pass before IsUploading is set, so no status events are
        // raised.
        if (!await pingApi.Ping())
        {
            return;
        }

        if (await CoreIocContainer.Resolve<ISessionUserService>().HasActiveUserRefreshTokenExpired())
        {
            return;
        }

        var progress = new ProgressGroup(OnProgress);
        // A single segment covers the whole pass. Its ExpectedCount grows as new route ids appear.
        var segmentProgress = progress.AddSegment();

        // Prevents counting a route twice, since each iteration re-reads the full list. For
        // example, ids [A,B] add the counts of A and B; after A is synced, [B] adds nothing.
        var seenRouteIds = new HashSet<string>();

        var failedMeasurements = new ConcurrentBag<UploadFailedMeasurement>();

        lastUploadStatus = null;
        IsUploading = true;
        OnUploadProgressChanged?.Invoke(new AdHocRouteUploadStatus(isRunning: true));

        while (true)
        {
            var unsyncedAdHocRouteIds = await routesRepository.GetAllUnsyncedAdHocRouteIds();
            if (unsyncedAdHocRouteIds == null)
            {
                break;
            }

            // Only one route is uploaded per iteration. An empty list ends the loop.
            var nextRouteId = unsyncedAdHocRouteIds.FirstOrDefault();
            if (nextRouteId == null)
            {
                break;
            }

            var newRouteIds = new List<string>(unsyncedAdHocRouteIds.Except(seenRouteIds));
            seenRouteIds.UnionWith(newRouteIds);

            foreach (var newRouteId in newRouteIds)
            {
                var measurementCount = await measurementRepository.GetUnsyncedCountWithRouteId(newRouteId);
                var metadataCount = await metadataRepository.GetUnsyncedCountByRouteId(newRouteId);
                segmentProgress.ExpectedCount += measurementCount;
                segmentProgress.ExpectedCount += metadataCount;
            }

            try
            {
                // The failedMeasurements.Add callback collects items that the uploader reports as
                // failed, for clean-up after the loop.
                await measurementUploader.UploadMeasurements(nextRouteId, 50, true, segmentProgress, failedMeasurements.Add);
                // The route is marked synced only when the upload returns without an exception.
                // Otherwise it stays unsynced for a later pass.
                await routesRepository.SetAdHocRouteSynced(nextRouteId, DateTime.UtcNow);
            }
            catch (HttpRequestException httpException) when (httpException.Message.Contains("The request timed out"))
            {
                // Every exception ends the whole pass. Timeouts and unstable-network errors are
                // logged as warnings, and anything else as an error.
                logger.Warn(httpException, "Uploading adhoc route measurements failed");
                // Skip the entire collection and return
                break;
            }
            catch (Exception exception) when (exception.IsUnstableNetwork())
            {
                logger.Warn(exception, "Uploading adhoc route measurements failed");
                // Skip the entire collection and return
                break;
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Uploading adhoc route measurements failed");
                // Skip the entire collection and return
                break;
            }
        }

        // Runs after both normal completion and a break, so failures collected before an error are
        // still handled.
        await HandleFailedMeasurements(failedMeasurements);

        // Clears running state and notifies listeners only after failure clean-up has finished.
        IsUploading = false;
        OnUploadProgressChanged?.Invoke(new AdHocRouteUploadStatus(isRunning: false));
    }

    private async Task HandleFailedMeasurements(ConcurrentBag<UploadFailedMeasurement> failedMeasurements)
    {
        // Iterates over an array snapshot of the bag.
        var failedMeasurementsCopy = failedMeasurements.ToArray();

        foreach (var failedMeasurement in failedMeasurementsCopy)
        {
            // Only items flagged ShouldDelete are removed. All others stay in storage and are just
            // logged.
            if (!failedMeasurement.ShouldDelete)
            {
                logger.Info(
                        $"Skipping clean up of failed measurement with type ${failedMeasurement.Measurement.GetType().FullName} and error ${failedMeasurement.Error}");
                continue;
            }

            if (failedMeasurement.Measurement is IMeasurement measurement)
            {
                // A measurement is deleted by point, route and type, while metadata is deleted by
                // its Id. For ad hoc items, the logged routeId is left blank.
                await measurementService.DeleteNodeData(measurement.PointId, measurement.RouteId, measurement.Type);
                logger
                    .WithParam("pointId", measurement.PointId)
                    .WithParam("routeId", failedMeasurement.IsAdHoc ? "" : measurement.RouteId)
                    .WithParam("collectionType", failedMeasurement.IsAdHoc ? "adhoc" : "route")
                    .WithParam("measurementType", measurement.Type.ToString())
                    .WithParam("measurementTimeStamp", measurement.TimeStamp)
                    .Info("Deleted a measurement that could not be uploaded (Hierarchy Tab)");
            }
            else if (failedMeasurement.Measurement is IMetaData metadata)
            {
                await metadataService.DeleteMetaData(metadata.Id);
                logger
                    .WithParam("pointId", metadata.PointId)
                    .WithParam("routeId", failedMeasurement.IsAdHoc ? "" : metadata.RouteId)
                    .WithParam("collectionType", failedMeasurement.IsAdHoc ? "adhoc" : "route")
                    .WithParam("metadataType", metadata.Type.ToString())
                    .WithParam("measurementTimeStamp", metadata.TimeStamp)
                    .Info("Deleted a metadata that could not be uploaded (Hierarchy Tab)");
            }
            else
            {
                // An item that is neither IMeasurement nor IMetaData is kept and logged as a
                // warning.
                logger.Warn("Skipping clean up measurement with type $" + failedMeasurement.Measurement.GetType().FullName);
            }
        }
    }
}
