/*
 * Runs a full route download and reports its progress. The sequence is: ping the server, read
 * whether asset images and additional files are wanted, download routes through the GraphQL
 * downloader, then fetch images and files only if the route download succeeded, then complete
 * overdue routes. After that it finishes up, refreshes the filter and logs timings. Sub-managers
 * report progress through handlers attached in the constructor. These handlers scale step numbers
 * by TotalSteps and forward messages to the callback the caller passed to PerformDownload. All
 * steps append to one shared syncErrors list, which is what PerformDownload returns. The class
 * also answers whether local data still needs uploading.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Services;
using BrilaNor.Core.Models;
using System.Linq;
using Foundation;
using BrilaNor.Core.Api.Ping;
using Polly;

namespace BrilaNor.Core.Data.Sync
{
    public class RoutesSyncService : IRoutesSyncService
    {
        private readonly IAdditionalFilesSyncManager additionalFilesSyncManager;
        private readonly IAssetImagesSyncManager assetImagesSyncManager;
        private readonly IRouteSyncManager routeSyncManager;
        private readonly INetwork network;
        private readonly ISQLiteMetadataRepository metadataRepository;
        private readonly ISQLiteMeasurementRepository measurementRepository;
        private readonly IUserSettings userSettings;
        private readonly IOverdueRouteSyncManager overdueRouteSyncManager;
        private readonly IFilterStorageService filterStorageService;
        private readonly ISQLiteCustomNodeIdRepository customNodeIdRepository;
        private readonly ISQLiteRoutesRepository routesRepository;
        private readonly ILogger logger;
        private readonly IGraphQlRoutesDownloader gqlRoutesDownloader;
        private readonly ISQLiteHierarchyAccessRepository accessRepository;
        private readonly IPingApi pingApi;
        /// <summary>
        /// Replaced at the start of each download after the ping succeeds. CancelDownload cancels
        /// it. It is checked before the image, file and overdue steps and passed into the GraphQL
        /// downloader.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Index of the step currently in progress; CurrentStepDisplay turns it into a percentage.
        /// </summary>
        private double CurrentStep { get; set; }

        public bool IsCheckingStep { get; private set; }
        /// <summary>
        /// Percentage of the bar reached at the start of CurrentStep, truncated to int. For
        /// example, TotalSteps 4 and CurrentStep 2 give 25 * 2 = 50; TotalSteps 3 and CurrentStep 1
        /// give 33.3, shown as 33.
        /// </summary>
        public int CurrentStepDisplay => (int)((100d / TotalSteps) * CurrentStep);
        public Action OnDownloadStarted { get; set; }
        public Action OnDownloadFinished { get; set; }
        public bool IsDownloading { get; private set; }
        public int NumberOfNewRoutes { get; private set; }
        /// <summary>
        /// Set only for the duration of PerformDownload. Outside it the handlers still run, but
        /// their messages go nowhere.
        /// </summary>
        private Action<DownloadProgressMessageItem> DownloadProgressAction { get; set; }
        /// <summary>
        /// One list for the service's lifetime. It is handed to the sub-managers, which add to it,
        /// and the same instance is returned to callers, so it is cleared rather than replaced.
        /// </summary>
        private readonly List<SyncErrorObject> syncErrors = new();
        /// <summary>
        /// Recomputed by CalculateTotalNumberOfSteps on each download; the initial 8 applies only
        /// before the first one.
        /// </summary>
        private int TotalSteps { get; set; } = 8;

        public RoutesSyncService(IAdditionalFilesSyncManager additionalFilesSyncManager, IAssetImagesSyncManager assetImagesSyncManager,
                                 IRouteSyncManager routeSyncManager, INetwork network, ISQLiteMetadataRepository metadataRepository,
                                 ISQLiteMeasurementRepository measurementRepository, IUserSettings userSettings,
                                 IOverdueRouteSyncManager overdueRouteSyncManager, IFilterStorageService filterStorageService,
                                 ISQLiteCustomNodeIdRepository customNodeIdRepository, ISQLiteRoutesRepository routesRepository,
                                 ILogger logger, IGraphQlRoutesDownloader gqlRoutesDownloader,
                                 ISQLiteHierarchyAccessRepository accessRepository, IPingApi pingApi)
        {
            this.additionalFilesSyncManager = additionalFilesSyncManager;
            this.assetImagesSyncManager = assetImagesSyncManager;
            this.routeSyncManager = routeSyncManager;
            this.network = network;
            this.metadataRepository = metadataRepository;
            this.measurementRepository = measurementRepository;
            this.userSettings = userSettings;
            this.overdueRouteSyncManager = overdueRouteSyncManager;
            this.filterStorageService = filterStorageService;
            this.customNodeIdRepository = customNodeIdRepository;
            this.routesRepository = routesRepository;
            this.logger = logger;
            this.gqlRoutesDownloader = gqlRoutesDownloader;
            this.accessRepository = accessRepository;
            this.pingApi = pingApi;

            // Subscriptions last as long as the service. They route every sub-manager's progress
            // and text through the private handlers below.
            routeSyncManager.UpdateTextAction += UpdateTextAction;
            assetImagesSyncManager.ProgressUpdateAction += ProgressUpdateAction;
            assetImagesSyncManager.IncrementProgressAction += IncrementProgressAction;
            assetImagesSyncManager.UpdateTextAction += UpdateTextAction;
            additionalFilesSyncManager.ProgressUpdateAction += ProgressUpdateAction;
            additionalFilesSyncManager.IncrementProgressAction += IncrementProgressAction;
            additionalFilesSyncManager.UpdateTextAction += UpdateTextAction;
            gqlRoutesDownloader.IncrementProgressAction += IncrementProgressAction;
        }

        /// <summary>
        /// Treats value as an absolute step index. For example, with TotalSteps 4 and value 3 the
        /// bar animates to 75.
        /// </summary>
        private void ProgressUpdateAction(double value, bool animated)
        {
            CurrentStep = value;
            InternalNotify(new DownloadProgressMessageItem
            {
                Operation = DownloadProgressOperations.AnimateTo,
                Value = CurrentStepDisplay
            });
        }

        /// <summary>
        /// Moves to the start of currentStep plus a fraction value of one step. For example, with
        /// TotalSteps 4, currentStep 1 and value 0.5: x is 25, CurrentStepDisplay is 25, and the
        /// bar goes to 25 + 0.5 * 25 = 37.5. CurrentStep itself is set only to currentStep; the
        /// fraction is not stored.
        /// </summary>
        private void IncrementProgressAction(int currentStep, double value)
        {
            CurrentStep = currentStep;
            var x = 100f / TotalSteps;
            double newValue = CurrentStepDisplay;
            newValue += value * x;
            InternalNotify(new DownloadProgressMessageItem
            {
                Operation = DownloadProgressOperations.AnimateTo,
                Value = newValue
            });
        }

        /// <summary>
        /// Records whether the current text belongs to a checking phase, so IsCheckingStep can be
        /// read while the text is shown.
        /// </summary>
        private void UpdateTextAction(XString value, bool checking)
        {
            IsCheckingStep = checking;
            InternalNotify(new DownloadProgressMessageItem
            {
                Operation = DownloadProgressOperations.UpdateText,
                StringValue = value
            });
        }

        /// <summary>
        /// Single exit for progress messages; the null-conditional call drops them when no download
        /// callback is set.
        /// </summary>
        private void InternalNotify(DownloadProgressMessageItem item)
        {
            DownloadProgressAction?.Invoke(item);
        }

        /// <summary>
        /// Yields each listed error type at most once, in this fixed order, however many errors of
        /// that type exist. Types not listed here, such as CompleteOverdueRoute, are never yielded,
        /// so they do not reach onErrors or the error log line.
        /// </summary>
        private IEnumerable<SyncErrorType> GetSyncErrorTypes()
        {
            if (SyncErrorUtils.HasErrorType(SyncErrorType.GQL, syncErrors))
            {
                yield return SyncErrorType.GQL;
            }

            if (SyncErrorUtils.HasErrorType(SyncErrorType.RouteInstances, syncErrors))
            {
                yield return SyncErrorType.RouteInstances;
            }

            if (SyncErrorUtils.HasErrorType(SyncErrorType.AssetImage, syncErrors))
            {
                yield return SyncErrorType.AssetImage;
            }

            if (SyncErrorUtils.HasErrorType(SyncErrorType.AdditionalFile, syncErrors))
            {
                yield return SyncErrorType.AdditionalFile;
            }

            if (SyncErrorUtils.HasErrorType(SyncErrorType.UnstableInternetConnection, syncErrors))
            {
                yield return SyncErrorType.UnstableInternetConnection;
            }

            if (SyncErrorUtils.HasErrorType(SyncErrorType.RequestTimedOut, syncErrors))
            {
                yield return SyncErrorType.RequestTimedOut;
            }
        }

        /// <summary>
        /// Two base steps (routes and overdue routes) plus one for each optional download. For
        /// example, images on and files off gives 3, and both on gives 4.
        /// </summary>
        private static int CalculateTotalNumberOfSteps(bool downloadAssetImages, bool downloadAdditionalFiles)
        {
            const int baseSteps = 2;
            var steps = baseSteps;
            if (downloadAssetImages)
            {
                steps += 1;
            }

            if (downloadAdditionalFiles)
            {
                steps += 1;
            }

            return steps;
        }

        /// <summary>
        /// Public entry point. The finally clears the progress callback and the downloading flag
        /// even if the internal run throws.
        /// </summary>
        public async Task<List<SyncErrorObject>> PerformDownload(Action<DownloadProgressMessageItem> downloadProgressAction,
                                                                 Action<IEnumerable<SyncErrorType>> onErrors)
        {
            if (IsDownloading)
            {
                return new List<SyncErrorObject>();
            }

            // Stored before the internal run so that the StartDownload message and everything
            // after it reach this caller.
            DownloadProgressAction = downloadProgressAction;
            try
            {
                return await PerformDownloadInternal(onErrors);
            }
            finally
            {
                DownloadProgressAction = null;
                IsDownloading = false;
            }
        }

        private async Task<List<SyncErrorObject>> PerformDownloadInternal(Action<IEnumerable<SyncErrorType>> onErrors)
        {
            // A second call while downloading returns an empty list at once.
            if (IsDownloading)
            {
                return new List<SyncErrorObject>();
            }

            // Resets progress before anything else; TotalSteps gets its real value only after the
            // ping succeeds.
            CurrentStep = 0;
            TotalSteps = 0;
            // Set before the first await, so a call made after this one has yielded sees a
            // download in progress and returns early.
            IsDownloading = true;

            OnDownloadStarted?.Invoke();

            InternalNotify(new DownloadProgressMessageItem
            {
                Operation = DownloadProgressOperations.StartDownload
            });

            // If the server does not answer, only the network error is recorded and the download
            // finishes immediately, without reading settings or creating a cancellation source.
            if (!await pingApi.Ping())
            {
                syncErrors.Add(new SyncErrorObject { Message = "Unstable network", ErrorType = SyncErrorType.UnstableInternetConnection });
                FinishDownloading(onErrors);
                return syncErrors;
            }

            var downloadAssetImages = await userSettings.GetDownloadAssetImages();
            var downloadAdditionalFiles = await userSettings.GetDownloadAdditionalFiles();

            // A fresh source per download, so a cancel from an earlier run does not affect this
            // one.
            cancellationTokenSource = new CancellationTokenSource();

            var sw = Stopwatch.StartNew();
            logger.Debug("Started downloading routes. GQL Downloader (routes V2)");

            // Clear all errors from preceding downloads
            syncErrors.Clear();

            CurrentStep = 0;
            // Fixed here so that every later progress message is scaled by the number of steps
            // that will actually run.
            TotalSteps = CalculateTotalNumberOfSteps(downloadAssetImages, downloadAdditionalFiles);

            var completedSteps = 0;
            var downloadStatistics = await DownloadRoutesUsingGql(completedSteps, downloadAssetImages, downloadAdditionalFiles);

            var completeOverdueRoutesSw = Stopwatch.StartNew();
            // Runs after routes, images and files, and is timed separately for the log.
            await CompleteAllOverdueRoutes(completedSteps);
            completeOverdueRoutesSw.Stop();
            completedSteps += 1;

            // Clears IsDownloading and sends CompleteDownload before the filter refresh and
            // logging, so the UI sees completion first.
            FinishDownloading(onErrors);

            // Refreshed after the download so the filter reflects the routes now stored.
            await filterStorageService.RefreshFilter();

            // Durations are logged in seconds with one decimal in invariant culture; for example,
            // 12.34 s becomes "12.3". Steps that did not run keep a zero TimeSpan and log "0.0".
            var downloadLogger = logger
                .WithParam("downloadRoutes.durationTotal", sw.Elapsed.TotalSeconds.ToString("f1", CultureInfo.InvariantCulture))
                .WithParam("downloadRoutes.durationRoutes", downloadStatistics.RoutesTimeSpan.TotalSeconds.ToString("f1", CultureInfo.InvariantCulture))
                .WithParam("downloadRoutes.durationAssetImages", downloadStatistics.AssetImagesTimeSpan.TotalSeconds.ToString("f1", CultureInfo.InvariantCulture))
                .WithParam("downloadRoutes.durationAdditionalFiles", downloadStatistics.AdditionalFilesTimeSpan.TotalSeconds.ToString("f1", CultureInfo.InvariantCulture))
                .WithParam("downloadRoutes.durationCompleteOverdueRoutes", completeOverdueRoutesSw.Elapsed.TotalSeconds.ToString("f1", CultureInfo.InvariantCulture))
                .WithParam("downloadRoutes.shouldDownloadAssetImages", downloadAssetImages)
                .WithParam("downloadRoutes.shouldDownloadAdditionalFiles", downloadAdditionalFiles)
                .WithParam("downloadRoutes.shouldUseGqlDownloader", true)
                .WithParam("downloadRoutes.numberOfPlants", downloadStatistics.PlantCount)
                .WithParam("downloadRoutes.numberOfInstances", downloadStatistics.InstanceCount)
                .WithParam("downloadRoutes.numberOfTemplates", downloadStatistics.TemplateCount);

            var syncErrorTypes = GetSyncErrorTypes().ToList();
            if (syncErrorTypes.Any())
            {
                // Adds one "SyncError.Type" parameter for each distinct error type, reusing the
                // same key.
                downloadLogger = downloadLogger.WithParams(syncErrorTypes.Select(e => ("SyncError.Type", e.ToString())).ToList());
                downloadLogger.Info("Finished downloading routes with errors");
            }
            else
            {
                downloadLogger.Info("Finished downloading routes");
            }

            return syncErrors;
        }

        /// <summary>
        /// Collected by DownloadRoutesUsingGql and returned by value for logging only.
        /// </summary>
        private struct DownloadStatistics
        {
            public int PlantCount { get; set; }
            public int InstanceCount { get; set; }
            public int TemplateCount { get; set; }
            public TimeSpan RoutesTimeSpan { get; set; }
            public TimeSpan AssetImagesTimeSpan { get; set; }
            public TimeSpan AdditionalFilesTimeSpan { get; set; }
        }

        /// <summary>
        /// The order is: clear the flag, raise OnDownloadFinished, send the full error list in
        /// CompleteDownload, then call onErrors only when at least one listed error type is
        /// present.
        /// </summary>
        private void FinishDownloading(Action<IEnumerable<SyncErrorType>> onErrors)
        {
            IsDownloading = false;

            OnDownloadFinished?.Invoke();

            InternalNotify(new DownloadProgressMessageItem
            {
                Operation = DownloadProgressOperations.CompleteDownload,
                SyncErrors = syncErrors
            });

            var syncErrorTypes = GetSyncErrorTypes().ToList();
            if (syncErrorTypes.Any())
            {
                onErrors(syncErrorTypes);
            }
        }

        /// <summary>
        /// Downloads routes, then images, then files. Images and files are skipped when the route
        /// download did not succeed, but their step counter still advances and their time is still
        /// recorded.
        /// </summary>
        private async Task<DownloadStatistics> DownloadRoutesUsingGql(int completedSteps,
                                                                      bool downloadAssetImages,
                                                                      bool downloadAdditionalFiles)
        {
            var result = new DownloadStatistics();

            // Shows the downloading text with checking set to false.
            UpdateTextAction(TK.Routes.Downloading, false);

            var companyId = await userSettings.GetSelectedCompanyId();
            // The plants fetched for the selected company both define the download scope and give
            // the plant count in the statistics.
            var alpLibraryPlants = await accessRepository.GetPlants(companyId);
            result.PlantCount = alpLibraryPlants.Count;

            var sw = Stopwatch.StartNew();

            // CurrentStep is still 0 at this point. The downloader appends to syncErrors, and its
            // progress arrives through the IncrementProgressAction subscription.
            var gqlResult = await gqlRoutesDownloader.DownloadRoutes(companyId, alpLibraryPlants, cancellationTokenSource.Token, syncErrors,
                                                                     (int)CurrentStep, downloadAssetImages, downloadAdditionalFiles);

            completedSteps += 1;

            result.InstanceCount = gqlResult.InstanceCount;
            result.TemplateCount = gqlResult.TemplateCount;
            result.RoutesTimeSpan = sw.Elapsed;

            sw.Restart();
            if (downloadAssetImages)
            {
                if (gqlResult.DidSucceed)
                {
                    // The image list comes from the downloader instance, which holds what the
                    // route download just collected.
                    await DownloadAssetImages(completedSteps, gqlRoutesDownloader.AssetImageInfos, companyId);
                }

                completedSteps += 1;
                result.AssetImagesTimeSpan = sw.Elapsed;
                sw.Restart();
            }

            if (downloadAdditionalFiles)
            {
                if (gqlResult.DidSucceed)
                {
                    // Additional files are likewise taken from the downloader's state after a
                    // successful route download.
                    await DownloadAdditionalFiles(gqlRoutesDownloader.AdditionalFiles, completedSteps);
                }

                completedSteps += 1;
                result.AdditionalFilesTimeSpan = sw.Elapsed;
                sw.Restart();
            }

            return result;
        }

        /// <summary>
        /// Returns without work if the download was cancelled; the elapsed milliseconds are logged
        /// for diagnostics only.
        /// </summary>
        private async Task DownloadAssetImages(int step, List<AssetImageInfo> assetImageInfos, string companyId)
        {
            if (cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            logger.Debug("Started downloading asset images");
            var sw = new Stopwatch();
            sw.Start();

            // Image errors are appended to the shared syncErrors list and progress is reported at
            // the given step.
            await assetImagesSyncManager.DownloadAssetImages(assetImageInfos, syncErrors, step, companyId);

            logger.Debug($"Finished downloading asset images: {sw.ElapsedMilliseconds}ms");
        }

        private async Task DownloadAdditionalFiles(List<AdditionalFile> additionalFiles, int step)
        {
            if (cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            logger.Debug("Started downloading additional files");
            var sw = new Stopwatch();
            sw.Start();

            // File errors are appended to the shared syncErrors list and progress is reported at
            // the given step.
            await additionalFilesSyncManager.DownloadAdditionalFiles(additionalFiles, syncErrors, step);

            logger.Debug($"Finished downloading additional files: {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Skipped on cancellation. Otherwise it waits for the overdue run, which may be a run
        /// already in progress that this call joins.
        /// </summary>
        private async Task CompleteAllOverdueRoutes(int step)
        {
            if (cancellationTokenSource.Token.IsCancellationRequested)
            {
                return;
            }

            logger.Debug("Started completing overdue routes");
            var sw = new Stopwatch();
            sw.Start();

            await overdueRouteSyncManager.CompleteAllOverdueRoutes(syncErrors, step);

            logger.Debug($"Finished completing overdue routes: {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Does nothing when no download is running. The null-conditional call covers the case
        /// where no token source has been created yet.
        /// </summary>
        public void CancelDownload()
        {
            if (!IsDownloading)
            {
                return;
            }

            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Checks four sources in order and stops at the first that reports pending work: unsynced
        /// measurements, unsynced metadata, completed local routes, then local custom node id
        /// changes. Both the measurement and metadata checks are given the ad hoc route ids.
        /// </summary>
        public async Task<bool> AnyUnsynchronizedItems()
        {
            var assetsRouteIds = await routesRepository.GetAdHocRouteIds().ConfigureAwait(false);
            var anyUploading = await measurementRepository.ExistsUnsynced(assetsRouteIds).ConfigureAwait(false);
            if (!anyUploading)
            {
                anyUploading = await metadataRepository.ExistsUnsynced(assetsRouteIds).ConfigureAwait(false);
            }

            if (!anyUploading)
            {
                anyUploading = await routesRepository.ExistsLocalCompletedRoutes().ConfigureAwait(false);
            }

            if (!anyUploading)
            {
                anyUploading = await customNodeIdRepository.HasLocalChanges().ConfigureAwait(false);
            }

            return anyUploading;
        }

        /// <summary>
        /// Precedence is offline, then downloading, then pending items. The repository checks run
        /// only when connected and idle.
        /// </summary>
        public async Task<SyncServiceSyncStatus> GetSyncStatus()
        {
            if (!network.IsConnected)
            {
                return SyncServiceSyncStatus.Offline;
            }

            if (IsDownloading)
            {
                return SyncServiceSyncStatus.FetchingRoutes;
            }

            if (!await AnyUnsynchronizedItems())
            {
                return SyncServiceSyncStatus.NothingToSync;
            }

            return SyncServiceSyncStatus.OkToSync;
        }
    }
}
