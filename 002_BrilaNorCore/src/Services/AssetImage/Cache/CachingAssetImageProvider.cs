/*
 * Serves asset images through an in-memory cache whose entries expire after sixty seconds, falling
 * back from stored files to a network refresh. Get checks the cache first, then the local file
 * service. When the image is still missing, the device is online and the ping succeeds, it asks
 * the file service to refresh the image and reads it locally again.
 */
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Services.AssetImage.Cache;

public class CachingAssetImageProvider : IAssetImageProvider
{
    private readonly IFileService fileService;
    private readonly IPingApi pingApi;
    private readonly Dictionary<string, CachedAssetImage> cachedAssetImages = new();

    private const int timeToLive = 60;

    public CachingAssetImageProvider(IFileService fileService, IPingApi pingApi)
    {
        this.fileService = fileService;
        this.pingApi = pingApi;
    }

    public void ClearCache() => cachedAssetImages.Clear();

    public async Task<AssetImage?> Get(string assetId)
    {
        // Find in cache
        if (cachedAssetImages.TryGetValue(assetId, out CachedAssetImage? cachedAssetImage))
        {
            bool isValid = cachedAssetImage.Deadline >= DateTimeOffset.Now;

            if (isValid)
            {
                return cachedAssetImage.Value;
            }
            else
            {
                cachedAssetImages.Remove(assetId);
            }
        }

        // Find local 
        var image = await GetLocal(assetId);
        // Null results are cached as well, so a missing image is not looked up again until its
        // entry expires.
        image ??= await GetRemote(assetId);

        // Another Get for the same id may have added an entry during the awaits above, and Add
        // would throw on a duplicate key.
        if (!cachedAssetImages.ContainsKey(assetId))
        {
            cachedAssetImages.Add(assetId, new CachedAssetImage(timeToLive)
            {
                Value = image
            });
        }

        return image;
    }

    private Task<AssetImage?> GetLocal(string assetId) =>
        fileService.LocalAssetImage(assetId);

    private async Task<AssetImage?> GetRemote(string assetId)
    {
        var isConnected = CoreIocContainer.Resolve<INetwork>().IsConnected;

        if (!isConnected || !await pingApi.Ping())
        {
            return null;
        }

        await fileService.RefreshAssetImage(assetId);

        return await GetLocal(assetId);
    }

    private class CachedAssetImage
    {
        public DateTimeOffset Deadline { get; private set; }
        public AssetImage? Value { get; set; }

        public CachedAssetImage(int ttl)
        {
            Deadline = DateTimeOffset.Now.AddSeconds(ttl);
        }
    }
}
