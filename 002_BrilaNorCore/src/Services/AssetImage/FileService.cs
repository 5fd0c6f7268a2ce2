/*
 * Keeps a local store of asset reference images: the image bytes live in a file repository and
 * their descriptive rows in an SQLite file-info repository, and the two are kept in step.
 * GetRemoteAssetImageInfos asks the remote API for each asset's newest reference image. Download
 * fetches those images, ReplaceStoredAssetImage swaps out the node's old bytes and row, and
 * LocalAssetImage reads them back. Lookups accept a node id, local id or file id. Remote lookups
 * and downloads run fifteen assets at a time, and lookup and storage errors are logged before
 * moving on to the next asset.
 */
using System.Globalization;
using Foundation;
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Data.Sync.Progress;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Services.AssetImage;

public class FileService : IFileService
{
    private readonly IAssetImageApi assetImageApi;
    private readonly IFileRepository fileRepository;
    private readonly ISQLiteFileInfoRepository fileInfoRepository;
    private readonly ILogger logger;
    /// <summary>
    /// Optional callback invoked alongside the logger for unexpected failures; it may receive a
    /// null exception, as for a failed download.
    /// </summary>
    public Action<Exception, string> LoggingAction { get; set; }

    public FileService(IAssetImageApi assetImageApi,
        IFileRepository fileRepository,
        ISQLiteFileInfoRepository fileInfoRepository,
        ILogger logger)
    {
        this.assetImageApi = assetImageApi;
        this.fileRepository = fileRepository;
        this.fileInfoRepository = fileInfoRepository;
        this.logger = logger;
    }
    
    public async Task RefreshAssetImage(string assetId)
    {
        var rs = await GetRemoteAssetImageInfos(new[] { assetId });
        // Only infos with an image URL are passed on, so a deleted-marker entry for the asset
        // downloads nothing.
        await Download(rs.Where(img => img.ImageUrl != null));
    }

    public async Task<IEnumerable<AssetImageInfo>> GetRemoteAssetImageInfos(IEnumerable<string> assetIds, 
        ProgressCounter counter = null)
    {
        // The ids are copied to a list once, so the concurrent run enumerates a fixed sequence.
        var readOnlyAssetIds = assetIds.ToList().AsReadOnly();
        var responses = new List<AssetImageInfo>();
        await AsyncUtils.RunWithConcurrency(15, readOnlyAssetIds, async assetId =>
        {
            AssetThing response = null;
            // Each catch below returns early, so no entry is added and the counter is not advanced
            // for that asset; only unexpected errors reach LoggingAction.
            try
            {
                response = await assetImageApi.GetAssetThing(assetId);
            }
            catch (UnauthorizedResponseException ex)
            {
                logger.WithParam(nameof(assetId), assetId).Warn(ex, "Unable to fetch asset image, asset removed?");
                return;
            }
            catch (Exception ex) when (ex.IsUnstableNetwork())
            {
                logger.WithParam(nameof(assetId), assetId).Warn(ex, "Unable to fetch asset image");
                return;
            }
            catch (Exception ex)
            {
                logger.WithParam(nameof(assetId), assetId).Error(ex, "Unable to fetch asset image");
                LoggingAction?.Invoke(ex, $"Unable to fetch asset image: {assetId}");
                return;
            }
            
            // Among the things tagged as the reference image, the one with the latest LastModified
            // is taken, and here LastModified is parsed with the current culture.
            var imageAsset = response?.Things?
                .Where(x => x.Tags.Contains("brareto_reference_image"))
                .OrderByDescending(x => DateTime.Parse(x.LastModified))
                .FirstOrDefault();

            if (imageAsset != null)
            {
                AssetImageInfo info = new AssetImageInfo
                {
                    NodeID = imageAsset.NodeId,
                    LastModified = imageAsset.LastModified,
                    FileID = imageAsset.FileId,
                    ImageUrl = imageAsset.ContentUrl,
                    MetaData = new AssetImageMetaData
                    {
                        BrilaNorLocalId = imageAsset.Metadata.BrilaNorLocalId,
                        NodeId = imageAsset.Metadata.NodeId,
                        MeasurementLocations = FilterValidMeasurementLocations(imageAsset?.Metadata.MeasurementLocations)
                    }
                };

                // Up to fifteen concurrent callbacks share this list, so each append takes its
                // lock; the result order follows completion, not input.
                lock (responses) { responses.Add(info); }
            }
            else
            {
                // With no reference image, the asset is reported as a deleted marker whose NodeID
                // is the requested asset id.
                lock (responses) { responses.Add(new AssetImageInfo() { NodeID = assetId , Deleted = true}); }
            }
            counter?.Increment(1);
        });
        return responses;
    }

    /// <summary>
    /// Drops locations whose value is null; a null dictionary stays null.
    /// </summary>
    private Dictionary<string, AssetImageCoordinate> FilterValidMeasurementLocations(Dictionary<string, AssetImageCoordinate>? dict)
    {
        if (dict == null)
        {
            return null;
        }

        var res = dict.Where((ml) => ml.Value != null);
        
        if (res == null)
        {
            return null;
        }

        return res.ToDictionary(ml => ml.Key, loc => loc.Value);
    }

    public async Task Download(IEnumerable<AssetImageInfo> assetImages, CancellationToken cancellationToken, ProgressCounter? counter = null)
    {
        await AsyncUtils.RunWithConcurrency(15, assetImages, async (assetImage) =>
        {
            AssetImageDataResponse? assetImageData = await assetImageApi.DownloadAssetImage(assetImage.ImageUrl, cancellationToken);

            // A null response only logs; nothing stored is changed, and the counter still advances
            // below.
            if (assetImageData == null)
            {
                LoggingAction?.Invoke(null, $"Image download failed for asset {assetImage.FileID}");
            }
            else
            {
                // Keeps the BrilaNorLocalId of an image already stored for this node, so a
                // replacement stays linked to the same local id.
                var fileInfos = await fileInfoRepository.GetByNodeId(assetImage.NodeID);
                var oldRefImage = fileInfos.FirstOrDefault()?.BrilaNorLocalId;

                // Images stored by this method always carry the reference-image tag, which
                // GetAssetImage uses to find them by node id.
                IFileInfo? imageInfo = CreateFileInfo(assetImage, AdditionalFileTypes.BraretoReferenceImage, oldRefImage, assetImageData);

                try
                {
                    // Storage errors are logged and swallowed so that one image does not stop the
                    // rest of the batch.
                    await ReplaceStoredAssetImage(imageInfo!, assetImageData.Data);
                }
                catch (Exception ex)
                {
                    LoggingAction?.Invoke(ex, $"Failed to replace stored asset image. {imageInfo.Id}");
                }
            }

            // Counts every image processed, whether it was stored or not.
            counter?.Increment(1);
        }
        );
    }
    
    /// <summary>
    /// Overload without cancellation, used by RefreshAssetImage.
    /// </summary>
    public async Task Download(IEnumerable<AssetImageInfo> assetImages, ProgressCounter? counter = null) =>
        await Download(assetImages, CancellationToken.None, counter);

    /// <summary>
    /// Writes only the descriptive row; no image bytes are downloaded or stored.
    /// </summary>
    public async Task AddOrUpdate(AssetImageInfo assetImage)
    {
        IFileInfo imageInfo = CreateFileInfo(assetImage, AdditionalFileTypes.BraretoReferenceImage);
        await UpdateFileInfo(imageInfo);
    }
    
    /// <summary>
    /// Returns false for a null id, an unknown image or a row that failed to delete; a missing
    /// image file alone does not make it fail.
    /// </summary>
    public async Task<bool> DeleteImageAndInfo(string nodeId) {
        if (nodeId == null) {
            return false;
        }

        var imgInfo = await GetAssetImage(nodeId);
        if (imgInfo == null) {
            return false;
        }

        var imageInfo = imgInfo;

        // Delete locally stored image
        if (fileRepository.HasAssetImage(imageInfo)) {
            DeleteStoredAssetImage(imageInfo);
        }

        // Remove cached file info
        if (await fileInfoRepository.Exists(imageInfo.Id)) {
            // The bytes are removed before the row, so a failed row delete returns false with the
            // file already gone.
            var res = await fileInfoRepository.DeleteById(imageInfo.Id);
            if (!res)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Outdated means the remote copy should be fetched again. It is true when an argument is
    /// missing, when no row or no bytes exist locally, or when the remote time is strictly later
    /// than the stored one; equal times count as current.
    /// </summary>
    public async Task<bool> ExistingFileOutdated(string? fileId, string? lastModified) {
        // If one of identifiers or properties is missing, it is outdated
        if (lastModified == null || fileId == null) {
            return true;
        }

        var storedFileInfo = await fileInfoRepository.GetById(fileId);
        if (storedFileInfo == null || storedFileInfo.LastModified == null || !ExistsLocally(storedFileInfo)) {
            return true;
        }

        // Both times are parsed with the invariant culture, so they must be in a format it reads
        // or Parse throws.
        DateTime storedLastModified = DateTime.Parse(storedFileInfo.LastModified, CultureInfo.InvariantCulture);
        return DateTime.Parse(lastModified, CultureInfo.InvariantCulture) > storedLastModified;
    }

    /// <summary>
    /// Looks up by node id (reference-image tag only), then by BrilaNor local id, then by file
    /// id, so any of the three can identify the image.
    /// </summary>
    private async Task<IFileInfo?> GetAssetImage(string nodeId) {
        // Check if file info already exists locally
        var imageInfo = (await fileInfoRepository.GetByNodeId(nodeId))
            .FirstOrDefault(f => f.Tags == AdditionalFileTypes.BraretoReferenceImage);

        if (imageInfo == null) {
            imageInfo = await fileInfoRepository.GetByBrilaNorLocalId(nodeId);
        }

        if (imageInfo == null) {
            imageInfo = await fileInfoRepository.GetById(nodeId);
        }

        return imageInfo;
    }

    /// <summary>
    /// Resolves the id as GetAssetImage does and returns null when no row exists or the stored
    /// bytes are missing or empty.
    /// </summary>
    public async Task<AssetImage?> LocalAssetImage(string assetId) {
        var imageInfo = await GetAssetImage(assetId);

        if (imageInfo != null) {
            var imageData = GetStoredAssetImage(imageInfo);
            if (imageData != null && imageData.Length > 0) {
                return new AssetImage {
                    ImageData = imageData,
                    MetaData = imageInfo.MetaData
                };
            }
        }

        return null;
    }

    #region Private methods

    /// <summary>
    /// The old image and row for the node are deleted first, so if storing fails afterwards the
    /// node is left without any image.
    /// </summary>
    private async Task<IFileInfo?> ReplaceStoredAssetImage(IFileInfo imageInfo, byte[] imageData) {
        await DeleteImageAndInfo(imageInfo.NodeId);

        // The bytes are stored under the info's local filename; if no filename can be derived or
        // storing fails, the method throws below.
        if (imageInfo.TryGetLocalFilename(out var filename) && fileRepository.StoreAssetImage(imageData, filename!)) {
            if (await fileInfoRepository.Add(imageInfo)) {
                return imageInfo;
            }
            
            // Clean up since something went wrong
            DeleteStoredAssetImage(imageInfo);
        }

        // Cannot update image
        throw new Exception("Failed storing asset image");
    }

    /// <summary>
    /// Keeps local-only fields (extension, node, local id, file name) from the stored row when a
    /// row with newInfo.Id exists.
    /// </summary>
    private async Task<bool> UpdateFileInfo(IFileInfo newInfo) {
        // Replace params which are unavailable from remote
        var fileInfo = await fileInfoRepository.GetById(newInfo.Id);
        if (fileInfo != null) {
            newInfo.FilenameExtension = fileInfo.FilenameExtension;
            newInfo.NodeId = fileInfo.NodeId;
            newInfo.BrilaNorLocalId = fileInfo.BrilaNorLocalId;
            newInfo.FileName = fileInfo.FileName;
        }
        return await fileInfoRepository.AddOrUpdate(newInfo);
    }

    /// <summary>
    /// Throws ArgumentException for a null info or an empty id instead of returning null.
    /// </summary>
    public byte[]? GetStoredAssetImage(IFileInfo assetImageInfo) {
        if (assetImageInfo == null || string.IsNullOrEmpty(assetImageInfo.Id)) {
            throw new ArgumentException("Missing required asset image info to get stored image",
                nameof(assetImageInfo));
        }

        return fileRepository.AssetImage(assetImageInfo);
    }

    private void DeleteStoredAssetImage(IFileInfo assetImageInfo) {
        if (assetImageInfo == null || string.IsNullOrEmpty(assetImageInfo.Id)) {
            throw new ArgumentException("Missing required asset image info to delete image",
                nameof(assetImageInfo));
        }

        fileRepository.DeleteAssetImage(assetImageInfo);
    }

    /// <summary>
    /// BrilaNorLocalId falls back to the node id when no earlier local id is given.
    /// </summary>
    private IFileInfo CreateFileInfo(AssetImageInfo assetImage, string? tags = null, string? localId = null, AssetImageDataResponse? assetImageData = null) {
        var fileInfo = fileInfoRepository.CreateFileInfo();
        fileInfo.Id = assetImage.FileID;
        fileInfo.FilenameExtension = assetImageData?.FileExtension;
        fileInfo.LastModified = assetImage.LastModified;
        fileInfo.Tags = tags;
        fileInfo.NodeId = assetImage.NodeID;
        fileInfo.BrilaNorLocalId = localId ?? assetImage.NodeID;

        // Only locations with a non-null key and both X and Y set are copied into the row's
        // metadata as XYCoordinate values.
        if (assetImage.MetaData?.MeasurementLocations is { } measurementLocations)
        {
            foreach (var (key, value) in measurementLocations)
            {
                if (key == null)
                {
                    continue;
                }

                if (value?.X != null && value?.Y != null)
                {
                    fileInfo.MetaData.MeasurementLocations.Add(key, new XYCoordinate()
                    {
                        X = value.X ?? 0.0,
                        Y = value.Y ?? 0.0
                    });
                }
            }
        }

        return fileInfo;
    }

    /// <summary>
    /// Merges the incoming info into any stored row with the same id; the stored extension is kept
    /// when the new info has none.
    /// </summary>
    public async Task<bool> Insert(IFileInfo fileInfo) {
        IFileInfo? oldFileInfo = await fileInfoRepository.GetById(fileInfo.Id);
        // The old image bytes are deleted only when the incoming info is newer than the stored
        // one.
        if (oldFileInfo != null && IsOutdated(fileInfo, oldFileInfo)) {
            this.fileRepository.DeleteAssetImage(oldFileInfo);
        }

        // Replace params which are unavailable from remote
        fileInfo.FilenameExtension ??= oldFileInfo?.FilenameExtension;

        return await fileInfoRepository.AddOrUpdate(fileInfo);
    }

    public Task<bool> Insert(IFileInfo fileInfo, byte[] bytes) {
        // Stores the bytes before touching the row; false means no filename could be derived or
        // the file store failed, and the row is left unchanged.
        if (fileInfo.TryGetLocalFilename(out var filename) && fileRepository.StoreAssetImage(bytes, filename!)) {
            return Insert(fileInfo);
        }

        return Task.FromResult(false);
    }

    /// <summary>
    /// True when the first argument's LastModified is strictly later than the second's; Insert
    /// passes the incoming info first and the stored one second.
    /// </summary>
    private bool IsOutdated(IFileInfo fileInfo, IFileInfo newFileInfo) {
        return DateTime.Compare(DateTime.Parse(fileInfo.LastModified, CultureInfo.InvariantCulture),
            DateTime.Parse(newFileInfo.LastModified, CultureInfo.InvariantCulture)) > 0;
    }

    /// <summary>
    /// Builds a repository row and lets the callback fill it; a null callback yields the unfilled
    /// row.
    /// </summary>
    private IFileInfo? CreateFileInfo(Action<IFileInfo>? callback) {
        IFileInfo fileInfo = this.fileInfoRepository.CreateFileInfo();
        callback?.Invoke(fileInfo);
        return fileInfo;
    }

    /// <summary>
    /// Each row the predicate rejects is removed along with its bytes. The call passes the file id,
    /// which GetAssetImage matches only after the node id and local id lookups miss.
    /// </summary>
    public async Task Cleanup(Predicate<IFileInfo> keep) {
        var files = await this.fileInfoRepository.GetAllAssets();
        foreach (var file in files) {
            if (!keep(file)) {
                await DeleteImageAndInfo(file.Id);
            }
        }
    }

    public bool ExistsLocally(IFileInfo info) {
        return this.fileRepository.HasAssetImage(info);
    }

    public async Task<IEnumerable<IFileInfo>> GetFileInfos(string nodeId)
    {
        return await fileInfoRepository.GetByNodeId(nodeId);
    }

    /// <summary>
    /// Copies the remote additional-file fields; the extension and local id are left as the
    /// repository's new row sets them.
    /// </summary>
    public IFileInfo ToFileInfo(AdditionalFile file) {
        return CreateFileInfo(info => {
            info.Id = file.FileID;
            info.LastModified = file.LastModified;
            info.Tags = file.Tags;
            info.NodeId = file.NodeId;
            info.FileName = file.FileName;
        })!;
    }

    #endregion
}
