/*
 * Loads AdditionalFileVM view models for a set of node ids. Download start and completion are
 * signalled through a caller-supplied IAdditionalFilesLoaderDownload callback with two
 * parameterless methods.
 */
using BrilaNor.Core.Services.AssetImage;

namespace BrilaNor.Core.Services.AdditionalFiles
{
    public interface IAdditionalFilesLoader
    {
        Task<List<AdditionalFileVM>> LoadAdditionalFiles(IEnumerable<string> nodeIds, IAdditionalFilesLoaderDownload callback);
    }

    public interface IAdditionalFilesLoaderDownload
    {
        void OnAdditionalFileDownloadingStarted();
        void OnAdditionalFileDownloadingCompleted();
    }
}
