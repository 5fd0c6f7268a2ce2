using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Models;
using Foundation;

namespace BrilaNor.Core.Api.Routes
{
    public class BraretoRoutesApi : ApiBase, IBraretoRoutesApi
    {
        public BraretoRoutesApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        /// <summary>
        /// The status a finished route is reported with; false for a route that is not finished.
        /// Force-completed without progress counts as missed, with some progress as partially
        /// completed.
        /// </summary>
        public static bool TryGetApiStatus(RouteStatus status, out ApiRouteStatus apiStatus)
        {
            (bool found, apiStatus) = status switch
            {
                RouteStatus.Completed or RouteStatus.COMPLETE => (true, ApiRouteStatus.COMPLETED),
                RouteStatus.PartiallyCompleted or RouteStatus.INCOMPLETE => (true, ApiRouteStatus.PARTIALLY_COMPLETED),
                RouteStatus.Missed or RouteStatus.FORCE_COMPLETED => (true, ApiRouteStatus.MISSED),
                _ => (false, default)
            };
            return found;
        }

        public Task<List<ApiRoute>> GetRoutes() =>
            Request<List<ApiRoute>>(HttpType.Get, $"{BaseUrl}/routes");

        public async Task<SetRouteStatusResponse?> SetRouteStatus(SetRouteStatusRequest req) =>
            await Request<SetRouteStatusResponse>(HttpType.Put, $"{BaseUrl}/routes/{Uri.EscapeDataString(req.RouteID)}/status", body: req);

        /// <summary>
        /// Without a timestamp the change is stamped now.
        /// </summary>
        public async Task<bool> SetRouteStatus(string routeId, ApiRouteStatus status, long? timestamp = null)
        {
            var response = await SetRouteStatus(new SetRouteStatusRequest
            {
                RequestID = Guid.NewGuid().ToString(),
                RouteID = routeId,
                Status = status,
                CreatedAt = timestamp ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            });
            return response?.IsRecieved ?? false;
        }

        public async Task<IEnumerable<IRouteTemplate>> GetTemplates() =>
            await Request<List<BraretoRouteTemplate>>(HttpType.Get, $"{BaseUrl}/route-templates");

        public async Task<PostRoutesInstancesResponse?> PostNewInstances(IList<RouteInstance> routes) =>
            await Request<PostRoutesInstancesResponse>(HttpType.Post, $"{BaseUrl}/routes/instances", body: new { Instances = routes });
    }
}
