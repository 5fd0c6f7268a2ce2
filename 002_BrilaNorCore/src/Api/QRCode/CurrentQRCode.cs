/*
 * Immutable value record holding a node identifier, a QR code string and an offset-aware
 * timestamp.
 */
using System;


namespace BrilaNor.Core.Api.QRCode;

public record CurrentQRCode(string NodeId, string QRCode, DateTimeOffset UpdatedAt);
