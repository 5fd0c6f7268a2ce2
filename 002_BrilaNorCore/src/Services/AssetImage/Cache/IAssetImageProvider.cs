/*
 * Fetches the AssetImage for an asset id asynchronously.
 */
namespace BrilaNor.Core.Services.AssetImage.Cache
{
    public interface IAssetImageProvider
    {
        Task<BrilaNor.Core.Services.AssetImage.AssetImage> Get(string assetId);
    }
}
