/*
 * Lists the distinct functional locations reached by a route's points, each paired with the nodes
 * that follow it in the point's ancestor list.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services
{
    public class RouteHierarchyService : IRouteHierarchyService
    {
        private readonly ISQLiteHierarchyRepository hierarchyRepository;

        public RouteHierarchyService(ISQLiteHierarchyRepository hierarchyRepository)
        {
            this.hierarchyRepository = hierarchyRepository;
        }

        public async Task<IEnumerable<NodeWithAncestors>> FunctionalLocations(string routeId)
        {
            var routePoints = await hierarchyRepository.GetPointsInRoute(routeId).ConfigureAwait(false);
            var flIdMap = new Dictionary<string, bool>();
            var functionalLocationsWithAncestors = new List<NodeWithAncestors>();
            foreach (var point in routePoints)
            {
                // Points whose functional location was already seen skip the ancestor query, so
                // the query runs once per location rather than once per point.
                if (!flIdMap.ContainsKey(point.FunctionalLocationId))
                {
                    var pointWithAncestors = (await hierarchyRepository.GetAncestors(point.Id, routeId).ConfigureAwait(false)).ToList();
                    // First throws when no ancestor has the functional-location type.
                    var functionalLocation = pointWithAncestors.First(n => n.Type == NodeType.FunctionalLocation);

                    if (!flIdMap.ContainsKey(functionalLocation.Id))
                    {
                        // Only the ancestors after the functional location are kept: if
                        // GetAncestors returned [P, L, F, A, B], F is stored with [A, B].
                        functionalLocationsWithAncestors.Add(new NodeWithAncestors(functionalLocation,
                            pointWithAncestors.SkipWhile(n => n.Id != functionalLocation.Id).Skip(1)
                            .ToList()));
                    }
                    // Both the found Id and the point's own FunctionalLocationId are marked in
                    // case they differ, so neither triggers another lookup or a duplicate entry.
                    flIdMap[functionalLocation.Id] = true;
                    flIdMap[point.FunctionalLocationId] = true;
                }
            }
            return functionalLocationsWithAncestors;
        }
    }
}
