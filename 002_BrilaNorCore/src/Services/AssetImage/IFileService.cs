/*
 * Declares handling of asset images and additional files. It converts an AdditionalFile to
 * IFileInfo, fetches remote asset image infos, and downloads them with optional progress counting
 * and cancellation. It can insert file infos with or without bytes, and read, check, refresh,
 * clean up or delete the locally stored copies. LoggingAction is an assignable Action that takes
 * an exception and a string.
 */
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Data.Sync.Progress;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services.AssetImage
{
    public interface IFileService
    {
        Action<Exception, string> LoggingAction { get; set; }
        Task Cleanup(Predicate<IFileInfo> fileInfo);
        IFileInfo ToFileInfo(AdditionalFile file);
        /// <summary>
        /// The ProgressCounter is optional here and in both Download overloads.
        /// </summary>
        Task<IEnumerable<AssetImageInfo>> GetRemoteAssetImageInfos(IEnumerable<string> assetId, ProgressCounter counter = null);
        Task<bool> Insert(IFileInfo additionalFiles);
        Task<bool> Insert(IFileInfo info, byte[] bytes);
        Task<BrilaNor.Core.Services.AssetImage.AssetImage> LocalAssetImage(string assetId);
        /// <summary>
        /// ExistsLocally, ToFileInfo and GetStoredAssetImage are synchronous, unlike the rest of
        /// this interface.
        /// </summary>
        bool ExistsLocally(IFileInfo fileInfo);
        Task<IEnumerable< IFileInfo>> GetFileInfos(string nodeId);
        Task<bool> DeleteImageAndInfo(string nodeId);
        /// <summary>
        /// Compares a stored file by id against a lastModified value passed as a string.
        /// </summary>
        Task<bool> ExistingFileOutdated(string fileId, string lastModified);
        Task AddOrUpdate(AssetImageInfo assetImage);
        Task Download(IEnumerable<AssetImageInfo> assetImages, ProgressCounter counter = null);
        /// <summary>
        /// Overload that adds a CancellationToken; the counter stays optional.
        /// </summary>
        Task Download(IEnumerable<AssetImageInfo> assetImages, CancellationToken cancelationToken, ProgressCounter counter = null);
        Task RefreshAssetImage(string assetId);
        byte[] GetStoredAssetImage(IFileInfo assetImageInfo);
    }
}
