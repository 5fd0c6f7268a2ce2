using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite;

/// <summary>
/// Methods for ISQLiteHierarchyRepository
/// </summary>
public interface ISQLiteHierarchyRepository
	: IBlobRepository
{
	/// <summary>
	/// Asset ids under the given company.
	/// </summary>
	Task<IEnumerable<string>> AssetIdsByCompanyId(string companyId);

	/// <summary>
	/// Replace the hierarchy in table
	/// </summary>
	/// <param name="routeTemplateId">Route from server</param>
	Task ReplaceRouteHierarchy(string routeTemplateId, IEnumerable<Action<INode>> node);
	/// <summary>
	/// Replaces the route hierarchy with nodes already built, instead of filling them in through
	/// setter actions.
	/// </summary>
	Task ReplaceRouteHierarchyNew(string routeTemplateId, List<SQLiteHierarchyNodeInternal> nodes);
	
	/// <summary>
	/// Get a list of points inside an asset
	/// </summary>
	/// <param name="assetId">Parent node or asset</param>
	/// <param name="routeId">Route ID of tree</param>
	/// <returns>List of point ids</returns>
	Task<List<string>> GetPointsUnderAsset(string assetId, string routeId);

	/// <summary>
	/// Fetches the assets containing an array of points
	/// </summary>
	/// <param name="routeId">Template ID</param>
	/// <param name="functionalLocationId">flc if to filter from</param>
	/// <returns>List of points with their respective NodeId, Name and OrderNumber data inside their hierarchy object</returns>
	Task<IEnumerable<AssetsViewNode>> GetAssetsAndPoints(string routeId, string functionalLocationId, string assetId = null);

	/// <summary>
	/// Gets a node from the Active table is available otherwise from Hierarchy
	/// </summary>
	/// <param name="nodeId">OGN or id of node</param>
	/// <param name="routeId">Active table's tree or route for hierarchy method</param>
	/// <returns>A node that was found, if not throws error</returns>
	Task<INode> GetNodeById(string nodeId, string routeId);
	/// <summary>
	/// A lighter lookup than GetNodeById that still takes a node id and a route id.
	/// </summary>
	Task<INode> GetSlimNodeById(string nodeId, string routeId);
	
	/// <summary>
	/// Get a list of node ids of nodes which are assets
	/// </summary>
	/// <returns>List of asset ids</returns>
	Task<IEnumerable<string>> GetAssetNodeIds();

	/// <summary>
	/// Fetches a list of points that match the given route template id
	/// </summary>
	/// <param name="routeId"></param>
	/// <returns>List of points</returns>
	Task<IEnumerable<INode>> GetPointsInRoute(string routeId);

	/// <summary>
	/// Gets a list of points from the same parent as <paramref name="pointId"/>
	/// </summary>
	/// <param name="pointId">Node id of Node</param>
	/// <returns>List of nodes of points</returns>
	Task<IEnumerable<INode>> GetSiblings(string pointId, string routeId);

	/// <summary>
	/// Tree of OGN and INode except of assets
	/// </summary>
	/// <param name="routeId">Tree id of points</param>
	/// <param name="flocId">FLC to filter for</param>
	/// <returns>Dictionary of OGN (point id) and INode</returns>
	Task<Dictionary<string, INode>> GetRoutePoints(string routeId, string flocId);

	/// <summary>
	/// Filter items built from the company's hierarchy.
	/// </summary>
	Task<IEnumerable<FilterItem>> GetFilterItems(string companyId);
	Task<string> GetCompanyNameById(string id);
	Task<string> GetPlantForRouteTemplate(string id);

	/// <summary>
	/// Delete all descendants of route ids that garanteed to be deleted
	/// </summary>
	Task DeleteGhostRouteData();
	/// <summary>
	/// Returns the number of hierarchy nodes removed.
	/// </summary>
	Task<int> DeleteUnusedHierarchyNodes();
	/// <summary>
	/// Ids of the inspection and lubrication points.
	/// </summary>
	Task<List<string>> GetInspectionAndLubricationPointIds();
	/// <summary>
	/// Ancestors of the node in the given route.
	/// </summary>
	Task<IEnumerable<INode>> GetAncestors(string nodeId, string routeId);
}
