/*
 * Declares asset lookups: fetch an asset record by id, and download an asset image or an
 * additional file by URL, both cancellable. The enum lists outcome codes: OK, Unauthorized,
 * NoContent, NoResponse and Error.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.AssetImage
{
    public enum AssetImageResponseError
    {
        OK,
        Unauthorized,
        NoContent,
        NoResponse,
        Error
    }

    public interface IAssetImageApi
    {
        Task<AssetThing> GetAssetThing(string assetId);
        Task<AssetImageDataResponse> DownloadAssetImage(string assetImageUrl, CancellationToken cancellationToken);
        Task<AssetImageResponseWithResult> DownloadAdditionalFile(string additionalFileUrl, CancellationToken cancellationToken);
    }
}
