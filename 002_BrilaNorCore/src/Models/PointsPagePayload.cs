/*
 * Navigation state for a points page: which floc, route, asset and point to show. Each method
 * resets the narrower fields when it sets a wider one, so no stale point survives a change of
 * asset or route. None of the methods touches the OnAdditionalFilesExistForNode callback.
 */
using System;
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.Models;

public class PointsPagePayload : IPointsPagePayload
{
    public string FlocId { get; set; }
    public string AssetId { get; set; }
    public string PointId { get; set; }
    public string RouteId { get; set; }
    public Action<MultiNode> OnAdditionalFilesExistForNode { get; set; }
    public bool HideAsset { get; set; }

    /// <summary>
    /// Resets all location fields and HideAsset; the callback stays set.
    /// </summary>
    public void Clear()
    {
        FlocId = null;
        AssetId = null;
        PointId = null;
        RouteId = null;
        HideAsset = false;
    }

    /// <summary>
    /// Keeps FlocId and RouteId, and clears PointId and HideAsset.
    /// </summary>
    public void GoToAsset(string assetId)
    {
        AssetId = assetId;
        PointId = null;
        HideAsset = false;
    }

    /// <summary>
    /// Sets the asset and point together; HideAsset defaults to false unless requested.
    /// </summary>
    public void GoToPoint(string pointId, string assetId, bool hideAsset = false)
    {
        AssetId = assetId;
        PointId = pointId;
        HideAsset = hideAsset;
    }

    /// <summary>
    /// Starting a new floc and route clears the asset, the point and HideAsset.
    /// </summary>
    public void Populate(string flocId, string routeId)
    {
        RouteId = routeId;
        FlocId = flocId;
        AssetId = null;
        PointId = null;
        HideAsset = false;
    }
}
