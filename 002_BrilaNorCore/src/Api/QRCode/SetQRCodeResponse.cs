/*
 * Immutable result pairing a boolean update flag with a CurrentQRCode record.
 */
namespace BrilaNor.Core.Api.QRCode;

public record SetQRCodeResponse(bool DidUpdate, CurrentQRCode Current);
