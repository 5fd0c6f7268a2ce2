/*
 * Storage contract for the ad hoc route hierarchy: plants are stored per company, and functional
 * locations, assets and measurement locations per plant, each level through its own
 * InsertOrReplace overload. Getters read the levels back by parent id, or fetch one plant, asset
 * or functional location by its id. One selected plant is kept per company through
 * SetSelectedPlant and GetSelectedPlant. DeleteHierarchy takes a plant id and a keepPlant flag
 * that defaults to false, and returns an int count to the caller.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite;

public interface ISQLiteAdHocRouteHierarchyRepository
{
	Task InsertOrReplace(IEnumerable<FunctionalLocation> functionalLocations, string plantId);
	Task InsertOrReplace(IEnumerable<AdHocRoutePlant> plants, string companyId);
	Task InsertOrReplace(IEnumerable<AdHocRouteAsset> assets, string plantId);
	Task InsertOrReplace(IEnumerable<AdHocRouteMeasurementLocation> measurementLocations, string plantId);
	/// <summary>
	/// Points are the only level written without a parent id argument, so any link to their asset
	/// has to come from the point objects.
	/// </summary>
	Task InsertOrReplace(IEnumerable<AdHocRoutePoint> points);
	Task<IEnumerable<AdHocRoutePlant>> GetPlantsForCompany(string companyId);
	Task<IEnumerable<AdHocRouteAsset>> GetAssetsForPlant(string plantId);
	Task<IEnumerable<AdHocRouteAsset>> GetAssetsForFunctionalLocation(string flcId);
	Task<IEnumerable<AdHocRoutePoint>> GetPointsForAsset(string assetId);
	Task<AdHocRouteAsset> GetAsset(string assetId);
	Task<AdHocRoutePlant> GetPlant(string plantId);
	Task<AdHocRoutePlant> GetSelectedPlant(string companyId);
	/// <summary>
	/// The selection is keyed by company id, so each company holds its own selected plant.
	/// </summary>
	Task SetSelectedPlant(string companyId, string plantId);
	Task<List<string>> GetInspectionAndLubricationPointIds();
	Task<int> DeleteHierarchy(string plantId, bool keepPlant = false);
	Task<IEnumerable<string>> GetAllAssetIds();
	Task<IEnumerable<AdHocRouteMeasurementLocation>> GetMeasurementLocations(string assetId);
	Task<List<FunctionalLocation>> GetFunctionalLocations(string plantId);
	Task SetLastDownloadedUtcNow(string plantId);
	Task<FunctionalLocation> GetFunctionalLocation(string nodeId);
	Task<List<string>> GetPlantPointIds(string plantId);
}
