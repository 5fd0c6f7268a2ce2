/*
 * Passes one route id from one screen to another; reading it clears it, so only the first read
 * succeeds.
 */
namespace BrilaNor.Core.Presenters;

public class ScrollToRoutePayload
{
    private string? nextRouteId;

    public void Populate(string routeId)
    {
        nextRouteId = routeId;
    }

    public bool TryGetNextRouteId(out string? routeId)
    {
        routeId = nextRouteId;
        nextRouteId = null;
        return routeId != null;
    }
}
