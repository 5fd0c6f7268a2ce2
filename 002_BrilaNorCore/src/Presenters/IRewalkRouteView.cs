/*
 * Shows routes that can be walked again, one or all at a time, and opens a route's functional
 * locations.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;

public interface IRewalkRouteView
{
    void OnRewalkableRouteUpdated(RewalkableRouteViewModel vm);
    void OnRewalkableRoutesUpdated(List<RewalkableRouteViewModel> vms);
    void OnNavigateToFunctionalLocationsView(string routeId, string routeName);
}
