/*
 * Keeps locally stored additional files for inspection and lubrication points in step with the
 * server. A full sync first removes files whose point has left both the regular and ad hoc routes.
 * It then saves all given metadata to SQLite and downloads content only for files not already
 * stored, reporting progress through the action properties via ProgressCounter. A per-point
 * refresh compares local and remote last-modified times, deletes local entries the server no
 * longer lists, and downloads new or newer files. Failures are logged and added to the caller's
 * error list rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Data.Sync.Progress;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using static BrilaNor.Core.Utils.TK;
using Foundation;

namespace BrilaNor.Core.Data.Sync
{
    public class AdditionalFilesSyncManager : IAdditionalFilesSyncManager, IProgressCounterDelegate
    {
        private IAdditionalFilesApi additionalFilesApi { get; }
        private IAssetImageApi assetImageApi { get; }
        private IFileService fileService { get; }
        private ILogger logger { get; }

        /// <summary>
        /// Error list supplied by the caller of DownloadAdditionalFiles; AddSyncError appends to it
        /// only when it has been set.
        /// </summary>
        private List<SyncErrorObject> SyncErrors { get; set; }
        private ISQLiteHierarchyRepository hierarchyRepository { get; }
        private ISQLiteAdHocRouteHierarchyRepository adHocRouteHierarchyRepository { get; }

        /// <summary>
        /// Progress callbacks; the instance passes itself as the delegate to ProgressCounter, so
        /// these are set before a sync.
        /// </summary>
        public Action<double, bool> ProgressUpdateAction { get; set; }
        public Action<int, double> IncrementProgressAction { get; set; }
        public Action<XString, bool> UpdateTextAction { get; set; }

        public AdditionalFilesSyncManager(
            IAdditionalFilesApi additionalFilesApi,
            IAssetImageApi assetImageApi,
            IFileService fileService,
            ILogger logger,
            ISQLiteAdHocRouteHierarchyRepository adHocRouteHierarchyRepository,
            ISQLiteHierarchyRepository hierarchyRepository
        )
        {
            this.additionalFilesApi = additionalFilesApi;
            this.assetImageApi = assetImageApi;
            this.fileService = fileService;
            this.logger = logger;
            this.adHocRouteHierarchyRepository = adHocRouteHierarchyRepository;
            this.hierarchyRepository = hierarchyRepository;
        }

        public async Task DownloadAdditionalFiles(List<AdditionalFile> additionalFiles, List<SyncErrorObject> concreteSyncErrors,
            int stepOffset)
        {
            // The download is reported as the step after the caller's offset, for example offset 3
            // gives step 4.
            int downloadingStep = stepOffset + 1;
            SyncErrors = concreteSyncErrors;

            try
            {
                UpdateTextAction?.Invoke(Routes.Checking, true);

                // Cleanup runs before the new metadata is inserted.
                await RemoveUnusedAdditionalFiles();

                // Every file's metadata is saved, but only files whose content is not on the
                // device are downloaded.
                var filesToDownload = (await InsertAllAdditionalFiles(additionalFiles)).Where(file => !fileService.ExistsLocally(file.Info) 
                ).ToList();

                if (filesToDownload.Any())
                {
                    UpdateTextAction?.Invoke(Routes.Downloading, false);

                    await ProgressCounter.ExecuteWithCounterAsync(
                        step: downloadingStep,
                        values: filesToDownload,
                        f: Download,
                        d: this);
                }
                else
                {
                    // With nothing to download, the step is still advanced so the overall progress
                    // keeps moving.
                    IncrementProgressAction?.Invoke(downloadingStep, 1);
                }
            }
            catch (Exception e)
            {
                // Any failure in the sequence is recorded as a sync error instead of reaching the
                // caller.
                AddSyncError($"{nameof(DownloadAdditionalFiles)}()", null, e);
            }
        }

        public async Task RemoveUnusedAdditionalFiles()
        {
            var routePointIds = await hierarchyRepository.GetInspectionAndLubricationPointIds();
            var otherRoutePointIds = await adHocRouteHierarchyRepository.GetInspectionAndLubricationPointIds();
            // The union of point ids from both repositories decides which info files are still
            // needed.
            var pointIds = new HashSet<string>(routePointIds.Union(otherRoutePointIds));

            // Only files of the BrilaNorInfo type are removed, and only when their node is on
            // neither the regular nor the ad hoc routes.
            bool shouldKeepFile(IFileInfo fileInfo) =>
                fileInfo.Tags != AdditionalFileTypes.BrilaNorInfo || pointIds.Contains(fileInfo.NodeId);

            await fileService.Cleanup(shouldKeepFile);
        }

        /// <summary>
        /// Pairs the stored file info with the URL its content is fetched from.
        /// </summary>
        class File
        {
            public IFileInfo Info { get; set; }
            public string URL { get; set; }
        }

        private async Task<IEnumerable<File>> GetRemoteFileMetadata(IEnumerable<string> pointIds, ProgressCounter counter)
        {
            try
            {
                // Server progress feeds the counter when one is given; the per-point refresh
                // passes none.
                var files = await additionalFilesApi.GetAdditionalFiles(pointIds, completed => counter?.Increment(completed));
                var localCopies = new List<AdditionalFile>();
                foreach (var file in files)
                {
                    // Each server record is copied field by field into a new AdditionalFile before
                    // being stored.
                    localCopies.Add(new AdditionalFile
                    {
                        Tags = file.Tags,
                        LastModified = file.LastModified,
                        NodeId = file.NodeId,
                        FileName = file.FileName,
                        ContentLength = file.ContentLength,
                        ContentType = file.ContentType,
                        URL = file.URL,
                        FileID = file.FileID
                    });
                }

                return await InsertAllAdditionalFiles(localCopies);
            }
            catch (Exception e)
            {
                AddSyncError($"{nameof(GetRemoteFileMetadata)}()", null, e);
                // Null tells DownloadAdditionalFilesForPoint to stop after the error has been
                // recorded.
                return null;
            }
        }

        /// <summary>
        /// converts each remote file to IFileInfo and saves it in sqlite
        /// </summary>
        private async Task<IEnumerable<File>> InsertAllAdditionalFiles(IEnumerable<AdditionalFile> files)
        {
            var insertedFiles = new List<File>();
            foreach (var file in files)
            {
                IFileInfo fileInfo = fileService.ToFileInfo(file);
                await fileService.Insert(fileInfo);
                insertedFiles.Add(new File
                {
                    Info = fileInfo,
                    URL = file.URL
                });
            }

            return insertedFiles;
        }

        /// <summary>
        /// Logs a failure and records it. Unstable-network and unauthorized exceptions are logged
        /// as warnings and all others as errors. When a bucket result is present, its status,
        /// message and error are attached as log parameters, and the recorded message becomes
        /// "[status] message".
        /// </summary>
        private void AddSyncError(string method, AssetImageResponseWithResult result, Exception exception)
        {
            var baseLogger = logger;
            if (result != null)
            {
                baseLogger = baseLogger.WithParam("assetImageBucketStatusCode", result.StatusCode)
                    .WithParam("assetImageBucketMessage", result.Message)
                    .WithParam("assetImageBucketError", result.Error);
            }

            if (exception.IsUnstableNetwork())
            {
                baseLogger.Warn(exception, $"{nameof(AdditionalFilesSyncManager)}.{method} failed");
            }
            else if (exception is UnauthorizedResponseException)
            {
                baseLogger.Warn(exception, $"{nameof(AdditionalFilesSyncManager)}.{method} failed");
            }
            else
            {
                baseLogger.Error(exception, $"{nameof(AdditionalFilesSyncManager)}.{method} failed");
            }

            if (SyncErrors != null)
            {
                if (result != null)
                {
                    SyncErrors.Add(new SyncErrorObject
                    {
                        ErrorType = SyncErrorType.AdditionalFile,
                        Message = $"[{result.StatusCode}] {result.Message}"
                    });
                }
                else
                {
                    SyncErrors.Add(new SyncErrorObject
                    {
                        ErrorType = SyncErrorType.AdditionalFile,
                        Message = exception?.Message
                    });
                }
            }
        }

        private async Task Download(IEnumerable<File> files, ProgressCounter counter)
        {
            await Download(files, counter, CancellationToken.None);
        }

        private async Task Download(IEnumerable<File> files, ProgressCounter counter, CancellationToken cancellationToken)
        {
            // The sequence is materialized once so concurrent workers share a fixed list.
            var fileList = files.ToList().AsReadOnly();
            // At most 15 downloads run at the same time.
            await AsyncUtils.RunWithConcurrency(15, fileList, async fileInfo =>
            {
                // A file without a URL is recorded and returns before the counter increment, so it
                // does not advance progress.
                if (fileInfo.URL == null)
                {
                    AddSyncError($"{nameof(Download)}() [no URL for {fileInfo.Info.Id}]", null, null);
                    return;
                }

                try
                {
                    var response = await assetImageApi.DownloadAdditionalFile(fileInfo.URL, cancellationToken);
                    if (response.Error == AssetImageResponseError.OK)
                    {
                        // The extension comes from the download response and is set before the
                        // content is stored with the info.
                        fileInfo.Info.FilenameExtension = response.Response.FileExtension;
                        await fileService.Insert(fileInfo.Info, response.Response.Data);
                    }
                    else
                    {
                        AddSyncError($"{nameof(Download)}()", response, null);
                    }
                }
                catch (Exception e)
                {
                    AddSyncError($"{nameof(Download)}()", null, e);
                }

                // Reached after a successful download, an error response or an exception, so each
                // attempted file counts once.
                counter?.Increment(1);
            });
        }

        public async Task DownloadAdditionalFilesForPoint(IEnumerable<string> pointIds, Action downloadStarted)
        {
            IEnumerable<File> remoteFiles;

            // Local infos for all points are fetched in parallel and flattened into one sequence.
            var fileInfoBags = await Task.WhenAll(pointIds.Select(nodeId => fileService.GetFileInfos(nodeId)));
            var localFileInfos = fileInfoBags.SelectMany(xs => xs);

            try
            {
                remoteFiles = await GetRemoteFileMetadata(pointIds, null);
                if (remoteFiles == null)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                AddSyncError($"{nameof(DownloadAdditionalFilesForPoint)}()", null, e);
                return;
            }

            // Remote files are keyed by id; when ids repeat, the first entry is kept.
            var remoteFilesToDownload = new Dictionary<string, File>();
            foreach (var file in remoteFiles)
            {
                if (!remoteFilesToDownload.TryGetValue(file.Info.Id, out _))
                {
                    remoteFilesToDownload[file.Info.Id] = file;
                }
            }
             
            // loop through the local file infos and remove remote files that match the local file id and are not newer than the local lastModified timestamp
            var localFilesToDelete = new List<IFileInfo>();
            foreach (var localFileInfo in localFileInfos)
            {
                // A remote file is skipped only when the local copy is at least as recent and its
                // content is on the device. A newer remote file, or a missing local file, stays in
                // the download set.
                if (remoteFilesToDownload.TryGetValue(localFileInfo.Id, out File file))
                {
                    var localLastModified = DateTime.Parse(localFileInfo.LastModified, System.Globalization.CultureInfo.InvariantCulture);
                    var remoteLastModified = DateTime.Parse(file.Info.LastModified, System.Globalization.CultureInfo.InvariantCulture);
                    if (localLastModified >= remoteLastModified)
                    {
                        if (fileService.ExistsLocally(localFileInfo))
                        {
                            remoteFilesToDownload.Remove(file.Info.Id);
                        }
                    }
                }
                else
                {
                    // Local infos that the server no longer lists are deleted together with their
                    // content.
                    localFilesToDelete.Add(localFileInfo);
                }
            }

            foreach (var localfileinfo in localFilesToDelete)
            {
                await fileService.DeleteImageAndInfo(localfileinfo.Id);
            }

            if (remoteFilesToDownload.Count > 0)
            {
                // The callback fires only when at least one file will be downloaded; no progress
                // counter is used here.
                downloadStarted();
                await Download(remoteFilesToDownload.Values, null);
            }
        }
    }
}
