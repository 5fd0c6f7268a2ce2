using System.Net;
using BrilaNor.Core.Api.Utils;
using Foundation;

namespace BrilaNor.Core.Api.AssetImage
{
    /// <summary>
    /// Asset things come from the API; image and file content is fetched from the absolute URLs
    /// they give, without a token.
    /// </summary>
    public class AssetImageApi : ApiBase, IAssetImageApi
    {
        private readonly IHttpClientFactory httpClientFactory;

        public AssetImageApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        {
            this.httpClientFactory = httpClientFactory;
        }

        public Task<AssetThing> GetAssetThing(string assetId) =>
            Request<AssetThing>(HttpType.Get, $"{BaseUrl}/assets/{Uri.EscapeDataString(assetId)}/things");

        /// <summary>
        /// Null when the download failed.
        /// </summary>
        public async Task<AssetImageDataResponse> DownloadAssetImage(string assetImageUrl, CancellationToken cancellationToken) =>
            (await DownloadAdditionalFile(assetImageUrl, cancellationToken)).Response;

        /// <summary>
        /// Failures come back as Error, not thrown; only cancellation throws. The file extension is
        /// that of the URL path, else the subtype of the content type ("image/png" gives "png").
        /// </summary>
        public async Task<AssetImageResponseWithResult> DownloadAdditionalFile(string additionalFileUrl, CancellationToken cancellationToken)
        {
            try
            {
                using var response = await httpClientFactory.CreateClient(nameof(NamedHttpClient.S3)).GetAsync(additionalFileUrl, cancellationToken);
                var data = await response.Content.ReadAsByteArrayAsync(cancellationToken);
                var error = response.StatusCode switch
                {
                    HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => AssetImageResponseError.Unauthorized,
                    _ when !response.IsSuccessStatusCode => AssetImageResponseError.Error,
                    _ when data.Length == 0 => AssetImageResponseError.NoContent,
                    _ => AssetImageResponseError.OK
                };
                string extension = Path.GetExtension(new Uri(additionalFileUrl).AbsolutePath).TrimStart('.');
                return new AssetImageResponseWithResult
                {
                    Error = error,
                    StatusCode = response.StatusCode,
                    Message = response.ReasonPhrase,
                    Response = error != AssetImageResponseError.OK ? null : new AssetImageDataResponse
                    {
                        Data = data,
                        FileExtension = extension != "" ? extension : response.Content.Headers.ContentType?.MediaType?.Split('/').Last()
                    }
                };
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                return new AssetImageResponseWithResult { Error = AssetImageResponseError.NoResponse, Message = e.Message };
            }
        }
    }
}
