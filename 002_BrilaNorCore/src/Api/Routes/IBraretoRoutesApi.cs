using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Api.Routes
{
    /// <summary>
    /// Route states as named by the backend; the member names are sent as they stand, so renaming
    /// them changes what is sent.
    /// </summary>
    public enum ApiRouteStatus
    {
        /// <summary>
        /// Route is currently assigned to user, but has not been sent to their device
        /// </summary>
        NOT_SENT,

        /// <summary>
        /// Route has been sent to the user's device
        /// </summary>
        SENT,

        /// <summary>
        /// The user's device has received route
        /// </summary>
        RECEIVED,

        /// <summary>
        /// User has completed route
        /// </summary>
        COMPLETED,

        /// <summary>
        /// User has started the route, but has not completed it.
        /// </summary>
        IN_PROGRESS,

        /// <summary>
        /// The route has been missed
        /// </summary>
        MISSED,

        /// <summary>
        /// The route has been partially completed
        /// </summary>
        PARTIALLY_COMPLETED,

        /// <summary>
        /// Overdue route closed with nothing collected
        /// </summary>
        START,

        /// <summary>
        /// Overdue route closed with some points collected
        /// </summary>
        LIVE,

        /// <summary>
        /// Overdue route closed with all points collected
        /// </summary>
        COMPLETE_LIVE,
    }

    public interface IBraretoRoutesApi
    {
        /// <summary>
        /// Returns the routes assigned to the signed-in user.
        /// </summary>
        Task<List<ApiRoute>> GetRoutes();
        Task<SetRouteStatusResponse?> SetRouteStatus(SetRouteStatusRequest req);
        
        /// <summary>
        /// Lighter form that reports only success; without a timestamp the time of the change is
        /// left to the implementation.
        /// </summary>
        Task<bool> SetRouteStatus(
            string routeId, 
            ApiRouteStatus status, 
            long? timestamp = null);
        
        /// <summary>
        /// Route templates used to create new route instances.
        /// </summary>
        Task<IEnumerable<IRouteTemplate>> GetTemplates();
        /// <summary>
        /// Creates route instances on the backend, for example routes a user made on the device.
        /// </summary>
        Task<PostRoutesInstancesResponse?> PostNewInstances(IList<RouteInstance> routes);
    }
}
