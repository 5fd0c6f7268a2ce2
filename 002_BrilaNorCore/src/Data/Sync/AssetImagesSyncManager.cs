/*
 * Brings locally stored asset images in line with image metadata from the server. Each incoming
 * info is checked against the local file: stale or absent files are queued for download through
 * the file service, and current ones only have their stored info refreshed. DownloadAssetImages
 * runs a fixed sequence of cleanup, check, company-scoped deletion and counted download, reporting
 * progress and text through the three callback properties. Failures become SyncErrorObject entries
 * in the caller's list rather than exceptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Api.AssetImage;
using Foundation;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Models;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Data.Sync.Progress;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Data.Sync
{
	public class AssetImagesSyncManager : IAssetImagesSyncManager, IProgressCounterDelegate
	{
        private readonly ISQLiteHierarchyRepository hierarchyRepository;
        private readonly ISQLiteAdHocRouteHierarchyRepository adHocRouteHierarchyRepository;
		IFileService fileService;
        private readonly ILogger logger;

        public Action<double, bool> ProgressUpdateAction { get; set; }
        public Action<int, double> IncrementProgressAction { get; set; }
        public Action<XString, bool> UpdateTextAction { get; set; }

        public AssetImagesSyncManager(ISQLiteHierarchyRepository hierarchyRepository, IFileService fileService, ILogger logger, ISQLiteAdHocRouteHierarchyRepository adHocRouteHierarchyRepository)
		{
            this.hierarchyRepository = hierarchyRepository;
            this.adHocRouteHierarchyRepository = adHocRouteHierarchyRepository;
            this.fileService = fileService;
            this.logger = logger;
		}

		/// <summary>
		/// Unlike the GQL path, this path deletes images for entries marked deleted or lacking a
		/// URL before downloading the rest.
		/// </summary>
		public async Task HandleImageInfos(IEnumerable<AssetImageInfo> imageInfos, CancellationToken cancellationToken)
		{
			var missingImages = await OnReceivedAssetImageInfo(imageInfos);
			await fileService.Download(missingImages, cancellationToken);
		}

		/// <summary>
		/// Any exception from the steps below is caught and recorded as a sync error, so callers
		/// never see it thrown. The download owns progress step stepOffset + 1.
		/// </summary>
		public async Task DownloadAssetImages(List<AssetImageInfo> assetImageInfos, List<SyncErrorObject> syncErrors, int stepOffset, string companyId)
		{
            int downloadingStep = stepOffset + 1;
			try
			{
                // Per-file download failures reach the caller's error list through this callback.
                // Resetting it in finally stops later downloads from writing into a list this call
                // no longer owns.
                fileService.LoggingAction = (e, message) => AddSyncError(syncErrors, e, message);

                await RemoveUnusedAssetImages();

                UpdateTextAction?.Invoke(TK.Routes.Checking, true);

                var missingImages = await OnReceivedAssetImageInfoGQL(assetImageInfos);

                // Runs after the check so that only assets absent from the incoming list lose
                // images. For example, if the company has assets A, B and C and infos arrive for A
                // and C, only B's image and info are deleted.
                await ClearImagesByCompany(companyId, assetIdsToKeep: assetImageInfos.Select(i => i.NodeID));

                if (missingImages.Any()) {
                    UpdateTextAction?.Invoke(TK.Routes.Downloading, true);

                    await ProgressCounter.ExecuteWithCounterAsync(
                        downloadingStep,
                        missingImages,
                        fileService.Download,
                        this);
                }
                else {
                    // The step is still advanced by its full amount of 1, so overall progress
                    // reaches its end even when nothing needs downloading.
                    IncrementProgressAction?.Invoke(downloadingStep, 1);
                }
			}
			catch (Exception e)
			{
                AddSyncError(syncErrors, e);
            }
            finally
            {
                fileService.LoggingAction = null;
            }
		}
               

        /// <summary>
        /// Every call appends one sync error with the same fixed message. The detail text only goes
        /// into the log as a parameter. Network instability and unauthorized responses log as
        /// warnings, and everything else, including a null exception, logs as an error.
        /// </summary>
        private void AddSyncError(List<SyncErrorObject> syncErrors, Exception e, string errorMessage = null)
        {
            var log = logger;
            if (!errorMessage.IsNullOrEmpty())
            {
                log = log.WithParam("errorMessage", errorMessage);
            }

            var message = "Downloading asset image failed";

            if (e is not null && e.IsUnstableNetwork())
            {
                log.Warn(e, message);
            }
            else if (e is UnauthorizedResponseException)
            {
                log.Warn(e, message);
            }
            else {
                log.Error(e, message);
            }
            syncErrors?.Add(new SyncErrorObject() { ErrorType = SyncErrorType.AssetImage, Message = message });

        }

        private async Task<IEnumerable<AssetImageInfo>> OnReceivedAssetImageInfo(IEnumerable<AssetImageInfo> remoteImages)
		{
			List<AssetImageInfo> missingImages = new List<AssetImageInfo>();

			foreach (var image in remoteImages)
			{
				if (string.IsNullOrEmpty(image.ImageUrl) || image.Deleted)
				{
                    // The local id from the metadata takes precedence when present, and NodeID is
                    // used otherwise.
                    var assetId = image.MetaData?.BrilaNorLocalId ?? image.NodeID;
                    await fileService.DeleteImageAndInfo(assetId); 
					continue;
				}

				// A true result marks the file for download. Otherwise the existing file is kept
				// and only its info is stored or updated.
				if(await fileService.ExistingFileOutdated(image.FileID, image.LastModified))
				{
					missingImages.Add(image);
				}
				else
				{
					await fileService.AddOrUpdate(image);
				}
			}

			return missingImages;
		}

        private async Task ClearImagesByCompany(string companyId, IEnumerable<string> assetIdsToKeep)
        {
            var assetIdsForCompany = await hierarchyRepository.AssetIdsByCompanyId(companyId);
            var assetIdsToRemove = assetIdsForCompany.Except(assetIdsToKeep);

            foreach (var assetId in assetIdsToRemove)
            {
                await fileService.DeleteImageAndInfo(assetId);
            }
        }

        /// <summary>
        /// Applies the same outdated check as OnReceivedAssetImageInfo but deletes nothing, because
        /// removal on this path is left to ClearImagesByCompany.
        /// </summary>
        private async Task<IEnumerable<AssetImageInfo>> OnReceivedAssetImageInfoGQL(IEnumerable<AssetImageInfo> remoteImages)
        {
            List<AssetImageInfo> missingImages = new List<AssetImageInfo>();

            foreach (var image in remoteImages)
            {
                if (await fileService.ExistingFileOutdated(image.FileID, image.LastModified))
                {
                    missingImages.Add(image);
                }
                else
                {
                    await fileService.AddOrUpdate(image);
                }
            }

            return missingImages;
        }

        /// <summary>
        /// Files not tagged as reference images are always kept. A reference image survives only
        /// when its NodeId belongs to an asset in either the hierarchy or the ad hoc route
        /// hierarchy.
        /// </summary>
        public async Task RemoveUnusedAssetImages()
        {
            var existingAssetIds = await hierarchyRepository.GetAssetNodeIds();
            var adHocAssetIds = await adHocRouteHierarchyRepository.GetAllAssetIds();

            // A set gives constant-time lookups, since the predicate runs once per stored file.
            var allAssetIds = new HashSet<string>(existingAssetIds.Union(adHocAssetIds));

            Predicate<IFileInfo> keepPredicate = fileInfo =>
                fileInfo.Tags != AdditionalFileTypes.BraretoReferenceImage ||
                allAssetIds.Contains(fileInfo.NodeId);

            await fileService.Cleanup(keepPredicate);
        }

    }
}
