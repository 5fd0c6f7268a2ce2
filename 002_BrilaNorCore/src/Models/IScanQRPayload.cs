/*
 * Starts QR scans that report either a scanned string or an asset chosen within a route.
 */
namespace BrilaNor.Core.Models;

using System;

public interface IScanQRPayload
{
    ScanSession CurrentSession { get; }
    void StartNewSession(Action<string> onResult);
    void StartFindingAsset(Action<INode> onAssetSelected, string routeId);
}
