/*
 * Extends IBlobRepository with async route-template operations. These cover company-filtered
 * checks and lists of rewalkable templates, lookup by id, adding a template with its rewalkable
 * flag, and ETag invalidation that returns an int.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.SQLite
{
	public interface ISQLiteRouteTemplatesRepository : IBlobRepository
	{
		Task<bool> HasRewalkableRouteTemplatesFiltered(string companyId);
		Task<IEnumerable<IRouteTemplate>> GetRewalkableRouteTemplatesFiltered(string companyId);
		Task<IRouteTemplate> GetById (string templateId);
		Task AddTemplate(IRouteTemplate template, bool rewalkable);
		Task<int> InvalidateAllETags();
	}
}
