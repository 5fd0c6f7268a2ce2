/*
 * Returns the functional-location nodes, each with its ancestors, for a route.
 */
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Services
{
    public interface IRouteHierarchyService
    {
        Task<IEnumerable<NodeWithAncestors>> FunctionalLocations (string routeId);
    }
}
