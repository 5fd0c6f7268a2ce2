using BrilaNor.Core.Api.Utils;
using Foundation;

namespace BrilaNor.Core.Api.QRCode
{
    public class QRCodeApi : ApiBase, IQRCodeApi
    {
        public QRCodeApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        /// <summary>
        /// An unknown asset answers 404, thrown as ApiResponseException.
        /// </summary>
        public async Task<SetQRCodeResponse?> SetQRCode(string assetId, string qrCode, DateTimeOffset updatedAt) =>
            await Request<SetQRCodeResponse>(HttpType.Put, $"{BaseUrl}/assets/{Uri.EscapeDataString(assetId)}/qr-code",
                body: new { QRCode = qrCode, UpdatedAt = updatedAt });
    }
}
