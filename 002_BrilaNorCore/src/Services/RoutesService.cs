/*
 * Sends route status changes to the server and wraps local route storage operations.
 * ForceCompleteRoute and DeleteLocalRoute only touch the local repository, while the status posts
 * only reach the API.
 */
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public class RoutesService : IRoutesService
{
    private readonly IBraretoRoutesApi routesApi;
    private readonly ISQLiteRoutesRepository routesRepository;

    public RoutesService(IBraretoRoutesApi routesApi, ISQLiteRoutesRepository routesRepository)
    {
        this.routesApi = routesApi;
        this.routesRepository = routesRepository;
    }

    public async Task<bool> PostRouteStatus(string routeId, ApiRouteStatus newStatus)
    {
        // Each request gets a new GUID as RequestID, so repeated calls are distinct requests; the
        // result is the server's IsRecieved flag.
        var args = new SetRouteStatusRequest
        {
            RequestID = Guid.NewGuid().ToString(),
            RouteID = routeId,
            Status = newStatus
        };

        var response = await routesApi.SetRouteStatus(args);
        return response.IsRecieved;
    }

    /// <param name="createdAt">This is used to send the created time of a route to the server. 
    /// We observed that in some case the server routes progress starts later than it actually took which screwed up the calculations. </param>
    public async Task<bool> PostRouteStatus(string routeId, ApiRouteStatus newStatus, long createdAt)
    {
        // Same request as the overload above, plus CreatedAt, which is passed through unchanged.
        var args = new SetRouteStatusRequest
        {
            RequestID = Guid.NewGuid().ToString(),
            RouteID = routeId,
            Status = newStatus,
            CreatedAt = createdAt
        };

        var response = await routesApi.SetRouteStatus(args);
        return response.IsRecieved;
    }

    public async Task ForceCompleteRoute(string routeId)
    {
        await routesRepository.ForceCompleteRoute(routeId);
    }

    public async Task<bool> DeleteLocalRoute(string id)
    {
        return await routesRepository.DeleteById(id);
    }

    /// <summary>
    /// Posts IN_PROGRESS only for a route found locally and not yet completed; a missing or
    /// completed route sends nothing, and the result of the post is discarded.
    /// </summary>
    public async Task SetInProgressStatusForRoute(string routeId)
    {
        var route = await routesRepository.GetRouteById(new RouteId(routeId));

        if (route != null && !route.IsCompleted)
        {
            await PostRouteStatus(routeId, ApiRouteStatus.IN_PROGRESS);
        }
    }
}
