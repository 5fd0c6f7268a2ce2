/*
 * Contracts for one asset's page in the hierarchy. The payload names the asset to show. The view
 * is filled by a presenter with image, name, description and detail sections, and can move on to
 * measuring or to collected data.
 */
namespace BrilaNor.Core.Presenters.Hierarchy;

using System.Collections.Generic;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Utils;

public interface IHierarchyAssetPayload
{
    string AssetId { get; }
    void Populate(string assetId);
}
public interface IHierarchyAssetView
{
    void NavigateToMeasurementView();
    void SetAssetImage(AssetImage assetImage);
    void SetAssetName(string assetName);
    void SetAutomationIds(string nameId, string noPointId, string assetImageId);
    void SetAssetDescription(string description);
    void ViewCollectedData();
    /// <summary>
    /// Enables or disables starting a data collection from this asset's page.
    /// </summary>
    void SetCollectionEnabled(bool isEnabled);
    void SetSection(List<AssetDetailsSectionViewModel> vm);
}
