/*
 * Holds points page navigation state: FlocId, route, and a selected asset or point. Its methods
 * clear, fill or move that state, and a callback flags nodes with additional files.
 */
namespace BrilaNor.Core.Models;

using System;
using BrilaNor.Core.ViewHelpers;

public interface IPointsPagePayload
{
    public string FlocId { get; }
    public string AssetId { get; }
    public string PointId { get; }
    public string RouteId { get; }
    public bool HideAsset { get; }
    public void Clear();
    public void Populate(string flocId, string routeId);
    public void GoToAsset(string assetId);
    public void GoToPoint(string pointId, string assetId, bool hideAsset = false);
    public Action<MultiNode> OnAdditionalFilesExistForNode { get; set; }
}
