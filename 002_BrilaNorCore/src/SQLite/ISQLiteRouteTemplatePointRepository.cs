/*
 * Declares async reading, setting and batch deletion of point ids attached to route templates,
 * keyed by the route template id.
 */
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite
{
	public interface ISQLiteRouteTemplatePointRepository
	{
		Task<List<SQLiteRouteTemplatePoint>> GetRouteTemplatePoints(string routeTemplateId);
		Task SetRouteTemplatePointIds(string routeTemplateId, IEnumerable<string> pointIds);
		Task DeleteRouteTemplatePoints(IEnumerable<string> routeTemplateIds);
	}
}
