/*
 * Sets an asset's QR code with an update time; response may be null.
 */
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.QRCode
{
    public interface IQRCodeApi
    {
        Task<SetQRCodeResponse?> SetQRCode(string assetId, string qrCode, DateTimeOffset updatedAt);
    }
}
