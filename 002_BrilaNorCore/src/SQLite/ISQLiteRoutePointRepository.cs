/*
 * Declares async access to the point ids stored for each route. Points can be read as plain
 * strings or as SQLiteRoutePoint rows, set for one route, and deleted for several routes in one
 * call.
 */
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite
{
    public interface ISQLiteRoutePointRepository
    {
        Task<List<string>> GetRoutePointIds(string routeId);
        Task<List<SQLiteRoutePoint>> GetRoutePoints(string routeId);
        Task SetRoutePointIds(string routeId, IEnumerable<string> pointIds);
        Task DeletePoints(IEnumerable<string> routeIds);
    }
}
