/*
 * Declares the async route store. Routes can be added or updated, deleted singly or in batches,
 * and cleared. Callers can read a route's ApiRouteStatus and progress, and list routes as
 * unsynced, ongoing, overdue, orphaned, filtered, or belonging to a company. Ad hoc routes have
 * their own queries by asset and id, plus separate saved and synced markers. The interface also
 * exposes an assignable OnAdHocRouteSaved Action.
 */
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite
{
	public interface ISQLiteRoutesRepository
	{
		Action OnAdHocRouteSaved { get; set; }

		Task<bool> AddOrUpdate (Models.Route route);
		Task<bool> ExistsLocalCompletedRoutes();
		Task<bool> DeleteById (string routeId);
		Task DeleteMany (IEnumerable<string> routeIds);
		Task Clear();
		/// <summary>
		/// Takes a RouteId value, whereas most other lookups here take a plain string id.
		/// </summary>
		Task<Models.Route> GetRouteById(RouteId routeId);
		Task<ApiRouteStatus> GetApiRouteStatus(string routeId);
		Task<double> GetRouteProgress (string routeId);
		/// <summary>
		/// Overload that also takes a flocId alongside the route id.
		/// </summary>
		Task<double> GetRouteProgress (string routeId, string flocId);
		Task<List<Models.Route>> GetUnSyncedRoutes();
		Task<List<RouteSlim>> GetIdsOfAllRoutesThatComeFromBraretoCentre();
		Task<List<RouteSlim>> GetOverdueRoutesToDelete();
		Task ForceCompleteRoute (string routeId);
		Task SetRouteNotNew (string routeId);
		Task<List<RouteSlim>> GetOngoingRoutes();
		Task<List<Models.Route>> GetRoutesFromFilter();
		Task<bool> IsAdHocRoute (RouteId routeId);
		Task<List<string>> FilterForAdHocRoutes (IEnumerable<string> routeIds);
		Task<List<string>> GetAdHocRouteIds();
		Task<List<AdHocRouteStatus>> GetAdHocRouteStatuses (string assetId);
		/// <summary>
		/// Counts ad hoc routes for an asset, narrowed by the given mlIds sequence.
		/// </summary>
		Task<int> GetNumberOfAdHocRoutes (string assetId, IEnumerable<string> mlIds);
		Task<List<string>> GetAllUnsyncedAdHocRouteIds();
		Task SetAdHocRouteSaved (string routeId);
		/// <summary>
		/// The caller supplies syncedAt rather than the repository choosing the time.
		/// </summary>
		Task SetAdHocRouteSynced (string routeId, DateTime syncedAt);

        Task<List<SQLiteRoute>> GetAllRoutes();
        Task<List<RouteSlim>> GetOrphanedRoutes();
		Task<List<RouteSlim>> GetRoutes(string companyId);
	}
}
