/*
 * Downloads one plant's hierarchy subtree over GraphQL, optionally syncs asset images and
 * additional files, then replaces the plant's locally stored hierarchy. DownloadAssetsForPlant
 * runs one download at a time, guarded by IsDownloading, and reports through OnStateChanged and
 * OnProgressUpdated. Progress comes from progressCompletedSteps divided by three and is read back
 * through GetProgressForPlant. Cancel signals the CancellationTokenSource shared with the running
 * download; a requested cancel makes the download return false, and other failures reset the state
 * and rethrow. Before the hierarchy is replaced, stored images and infos for assets and points no
 * longer present remotely are deleted.
 */
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using System.Text.Json;
using BrilaNor.Core.Api.Exceptions;
using Foundation;
using ILogger = Foundation.ILogger;

namespace BrilaNor.Core.Services
{
    public class AssetDownloadService : IAssetsDownloader
    {
        /// <summary>
        /// A new source is created for each download; Cancel only triggers it while IsDownloading
        /// is true.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Counts finished phases (fetch, images, additional files), and is incremented once more
        /// after the hierarchy is saved.
        /// </summary>
        private int progressCompletedSteps = 0;
        private const int ProgressTotalSteps = 3;
        private readonly IAssetImagesSyncManager assetImagesSyncManager;
        private readonly IFileService fileService;
        private readonly IGraphQLApi graphQlApi;
        private readonly ISQLiteAdHocRouteHierarchyRepository assetsHierarchyRepository;
        private readonly IAssetImageApi assetImageApi;
        private readonly IUserSettings userSettings;
        private readonly Foundation.ILogger logger;

        public bool IsDownloading { get; private set; }
        public string CurrentPlantId { get; private set; }

        public Action<string, float> OnProgressUpdated { get; set; }
        public Action<string, Models.PlantDownloadState> OnStateChanged { get; set; }

        public AssetDownloadService(IAssetImagesSyncManager assetImagesSyncManager, IFileService fileService, IGraphQLApi graphQlApi, ISQLiteAdHocRouteHierarchyRepository assetsHierarchyRepository, IAssetImageApi assetImageApi, IUserSettings userSettings, Foundation.ILogger logger)
        {
            this.assetImagesSyncManager = assetImagesSyncManager;
            this.fileService = fileService;
            this.graphQlApi = graphQlApi;
            this.assetsHierarchyRepository = assetsHierarchyRepository;
            this.assetImageApi = assetImageApi;
            this.userSettings = userSettings;
            this.logger = logger;
        }

        /// <summary>
        /// Returns false at once if a download is already running, and false when the run was
        /// cancelled through Cancel; returns true only after the hierarchy and the download time
        /// are stored.
        /// </summary>
        public async Task<bool> DownloadAssetsForPlant(string plantId)
        {
            if (IsDownloading)
            {
                return false;
            }

            // These fields are reset and claimed before the first await, so a later call made
            // while this one is pending is rejected by the check above.
            this.progressCompletedSteps = 0;
            this.CurrentPlantId = plantId;
            this.IsDownloading = true;
            this.cancellationTokenSource = new CancellationTokenSource();

            OnStateChanged?.Invoke(plantId, Models.PlantDownloadState.Downloading);

            var downloadAssetImages = await userSettings.GetDownloadAssetImages();
            var downloadAdditionalFiles = await userSettings.GetDownloadAdditionalFiles();

            var logger = this.logger.WithParam("plantId", plantId).WithParam("downloadAssetImages", downloadAssetImages).WithParam("downloadAdditionalFiles", downloadAdditionalFiles);
            logger.Debug("Start downloading plant");

            List<GraphQLNodeV2> nodes;
            try
            {
                // With no steps done yet, GetProgressForPlant reports the 0.1 floor rather than 0.
                this.OnProgressUpdated?.Invoke(this.CurrentPlantId, this.GetProgressForPlant(this.CurrentPlantId));
                nodes = await graphQlApi.GetSubtreeV2(plantId, downloadAssetImages, downloadAdditionalFiles, cancellationTokenSource.Token);
                // filter out faulty points with no MT
                nodes.RemoveAll(n => n.IsPoint() && !n.HasValidPointMeasurementType());
                this.progressCompletedSteps++;
                this.OnProgressUpdated?.Invoke(this.CurrentPlantId, this.GetProgressForPlant(this.CurrentPlantId));

                if (downloadAssetImages)
                {
                    // Only asset nodes that carry image data go to the sync manager; assets
                    // without it have their local image removed after the fetch phase.
                    var infos = nodes.Where(node => node.Type == "asset" && node.AssetImage != null).Select(asset => asset.GetAssetImageInfo());
                    await this.assetImagesSyncManager.HandleImageInfos(infos, cancellationTokenSource.Token);
                }
                // Counted even when images are skipped, so the fetch phase still ends at three of
                // three steps.
                this.progressCompletedSteps++;

                this.OnProgressUpdated?.Invoke(this.CurrentPlantId, this.GetProgressForPlant(this.CurrentPlantId));
                if (downloadAdditionalFiles)
                {
                    await DownloadAdditionalFiles(plantId, nodes.SelectMany(n => n.GetAdditionalFiles()), cancellationTokenSource.Token);
                }

                this.progressCompletedSteps++;
                this.OnProgressUpdated?.Invoke(this.CurrentPlantId, this.GetProgressForPlant(this.CurrentPlantId));
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex.InnerException is TaskCanceledException)
            {
                // Cancellation may surface directly or wrapped as the inner exception; only a
                // cancel requested on this source returns false, and any other task cancellation
                // is rethrown.
                OnStateChanged?.Invoke(plantId, Models.PlantDownloadState.Downloaded);
                this.CurrentPlantId = null;
                this.IsDownloading = false;

                if (cancellationTokenSource.IsCancellationRequested)
                {
                    return false;
                }

                throw;
            }
            catch (Exception ex)
            {
                OnStateChanged?.Invoke(plantId, Models.PlantDownloadState.Downloaded);
                
                this.CurrentPlantId = null;

                // Unstable network errors are logged as warnings, GraphQL errors add the server's
                // error text, and anything else is logged as an error.
                if (ex.IsUnstableNetwork())
                {
                    logger.Warn(ex, "Error while downloading assets");
                }
                else if (ex is GraphQLApi.GraphQLException gqlEx)
                {
                    logger.WithParam("gqlErrors", gqlEx.ErrorsAsString)
                        .Error(ex, "Error while downloading assets");
                }
                else
                {
                    logger.Error(ex, "Error while downloading assets");
                }

                this.IsDownloading = false;
                throw;
            }

            try
            {
                // Read before DeleteHierarchy clears the plant, so this list holds the previously
                // stored assets to compare against the remote nodes.
                var allLocalPlantAssets = (await this.assetsHierarchyRepository.GetAssetsForPlant(plantId)).ToList();

                if (downloadAssetImages)
                {
                    var assetsWithNoImageInfo = nodes.Where(node => node.Type == "asset" && node.AssetImage == null);
                    foreach (var asset in assetsWithNoImageInfo)
                    {
                        await this.fileService.DeleteImageAndInfo(asset.Id);
                    }
                }

                // Example: stored assets A, B, C and remote assets B, C, D give A, whose image and
                // the images of its stored points are then deleted.
                var removedAssetIds = (allLocalPlantAssets.Select(a => a.Id)).Except(nodes.Where(n => n.Type == "asset").Select(n => n.Id)).ToList();
                foreach (var assetId in removedAssetIds)
                {
                    await fileService.DeleteImageAndInfo(assetId);
                    var points = (await assetsHierarchyRepository.GetPointsForAsset(assetId)).ToList();
                    foreach (var point in points)
                    {
                        await this.fileService.DeleteImageAndInfo(point.Id);
                    }
                }

                // The plant is cleared and then refilled with functional locations, assets,
                // measurement locations and points, in that order.
                await this.assetsHierarchyRepository.DeleteHierarchy(plantId, true);
                await this.assetsHierarchyRepository.InsertOrReplace(nodes.Where(n => n.Type == "functional_location").Select(fl => fl.ToFunctionalLocation()), plantId);
                await this.assetsHierarchyRepository.InsertOrReplace(nodes.Where(n => n.Type == "asset").Select(n => n.ToAsset()), plantId);
                var measurementLocations = nodes.Where(n => n.Type == "measurement_location").Select(n => n.ToMeasurementLocation()).ToList();
                await this.assetsHierarchyRepository.InsertOrReplace(measurementLocations, plantId);

                // Helper dictionary for quick lookup by ID
                var mlDict = measurementLocations.ToDictionary(ml => ml.Id);

                // Only nodes whose Type parses as a point type become points; each takes its
                // parent's measurement location Id and position, or null when the parent is not a
                // measurement location. ToDictionary above throws if two measurement locations
                // share an Id.
                await this.assetsHierarchyRepository.InsertOrReplace(nodes.Where(n => Models.SQLite.PointTypeUtils.TryParse(n.Type, out _)).Select(n => n.ToPoint(FindMlData(n.ParentId, mlDict))));

                // Stamped only after every insert has succeeded; any failure in this block resets
                // the state and rethrows.
                await this.assetsHierarchyRepository.SetLastDownloadedUtcNow(plantId);
            }
            catch (Exception)
            {
                OnStateChanged?.Invoke(plantId, Models.PlantDownloadState.Downloaded);
                this.CurrentPlantId = null;
                this.IsDownloading = false;
                throw;
            }

            OnStateChanged?.Invoke(plantId, Models.PlantDownloadState.Downloaded);
            this.CurrentPlantId = null;
            this.IsDownloading = false;
            // CurrentPlantId is already null here, so this report is made with a null plant id.
            this.progressCompletedSteps++;
            this.OnProgressUpdated?.Invoke(this.CurrentPlantId, this.GetProgressForPlant(this.CurrentPlantId));

            return true;
        }

        /// <summary>
        /// Find measurement location data (ID and position) for a given node ID.
        /// </summary>
        private static (string Id, long? Position)? FindMlData(string nodeId, Dictionary<string, Models.AdHocRouteMeasurementLocation> mlDict)
        {
            // Returns null when the node's parent is not among the downloaded measurement
            // locations; a null nodeId makes TryGetValue throw.
            if (mlDict.TryGetValue(nodeId, out var ml))
            {
                return (ml.Id, ml.Position);
            }

            return null;
        }

        public Models.PlantDownloadState GetDownloadStateForPlant(string plantId)
        {
            // Any plant other than the one currently downloading reports Downloaded, including
            // plants never downloaded.
            return this.CurrentPlantId == plantId ? Models.PlantDownloadState.Downloading : Models.PlantDownloadState.Downloaded;
        }

        /// <summary>
        /// Returns a value between 0 and 1 about the progress of the currently running download.
        /// </summary>
        public float GetProgressForPlant(string plantId)
        {
            if (plantId != CurrentPlantId)
            {
                return 0;
            }

            // Example: one of three steps done gives about 0.33; while downloading with no steps
            // done, the 0.1 floor is returned instead of 0.
            var progress = this.progressCompletedSteps / (float)ProgressTotalSteps;

            if (!this.IsDownloading)
            {
                return progress;
            }

            return Math.Max(progress, 0.1f);
        }

        public void Cancel()
        {
            if (this.IsDownloading)
            {
                this.cancellationTokenSource.Cancel();
            }
        }

        private async Task DownloadAdditionalFiles(string plantId, IEnumerable<AdditionalFile> files, CancellationToken cancellationToken)
        {
            // Stale local files are removed first, then an info is stored for every remote file,
            // even those already present locally.
            await this.CleanAdditionalFiles(plantId, files);

            // filter out files to be downloaded
            var fileInfosAndFiles = files.Select(file => (fileService.ToFileInfo(file), file)).ToList();
            foreach (var tuple in fileInfosAndFiles)
            {
                await fileService.Insert(tuple.Item1);
            }

            // Lazily evaluated, so ExistsLocally is checked as RunWithConcurrency enumerates the
            // list.
            var filesToDownload = fileInfosAndFiles.Where(file => !fileService.ExistsLocally(file.Item1));

            // 15 is chosen arbitrary, since .Net default concurrency setting is quote: 'same as the maximum number of concurrently running threads in the thread pool'
            await AsyncUtils.RunWithConcurrency(15, filesToDownload, async tuple =>
            {
                // Any non-OK response throws, which reaches DownloadAssetsForPlant's catch for
                // other errors, where it is logged and rethrown.
                var response = await this.assetImageApi.DownloadAdditionalFile(tuple.file.URL, cancellationToken);
                if (response.Error != AssetImageResponseError.OK)
                {
                    throw new Exception("failed to download additional file: " + tuple.file.URL);
                }

                // The file extension is only known from the response, so the info is stored again
                // together with the file data.
                tuple.Item1.FilenameExtension = response.Response.FileExtension;
                await this.fileService.Insert(tuple.Item1, response.Response.Data);
            });
        }

        private async Task CleanAdditionalFiles(string plantId, IEnumerable<AdditionalFile> remoteFiles)
        {
            // clean removed files
            var remoteFileIds = remoteFiles.Select(file => file.FileID);
            // Only files attached to points already stored for the plant are checked; each local
            // file whose Id is not among the remote FileIDs is deleted. remoteFileIds is a lazy
            // query, so remoteFiles is enumerated again for every local file checked.
            var pointIds = await this.assetsHierarchyRepository.GetPlantPointIds(plantId);
            foreach (var pointId in pointIds)
            {
                var localPointFiles = (await this.fileService.GetFileInfos(pointId)).Where(file => !remoteFileIds.Contains(file.Id));
                foreach (var localFile in localPointFiles)
                {
                    await this.fileService.DeleteImageAndInfo(localFile.Id); 
                }
            }
        }
    }
}
