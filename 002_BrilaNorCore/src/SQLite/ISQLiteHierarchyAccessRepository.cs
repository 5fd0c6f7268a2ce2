/*
 * Stores the hierarchy nodes the user can access; InsertOrReplace receives one configuring action
 * per node instead of node objects, and queries return companies, sites and plants.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.SQLite;

public interface ISQLiteHierarchyAccessRepository
{
	Task InsertOrReplace(IEnumerable<Action<IHierarchyAccess>> nodes, bool deleteAll);
	Task<IHierarchyAccess> Get(string nodeId);
	Task<IHierarchyAccess> GetFirst();
	Task<List<IHierarchyAccess>> GetSitesAndPlants(string companyId);
	Task<List<IHierarchyAccess>> GetPlants(string companyId);
	Task<IEnumerable<IHierarchyAccess>> GetUserAccessibleCompanies();
}
