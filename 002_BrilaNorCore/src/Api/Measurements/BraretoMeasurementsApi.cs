/*
 * Measurements and graph-point queries are posted as JSON to paths under BaseUrl. A missing value
 * goes through the normal measurement endpoint with a new random request id.
 */
using BrilaNor.Core.Api.Utils;
using Foundation;

namespace BrilaNor.Core.Api.Measurements
{
    public class BraretoMeasurementsApi : ApiBase, IBraretoMeasurementsApi
    {
        public BraretoMeasurementsApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        public async Task<GetGraphPointResponse?> GetGraphPoints(GetGraphPointsRequest? req) =>
            await Request<GetGraphPointResponse>(HttpType.Post, $"{BaseUrl}/measurements/graph-points", body: req);

        /// <summary>
        /// PostMissingValue also sends its request through this method, as a single measurement
        /// built by CreateMeasurementRequest.ToRequest.
        /// </summary>
        public Task<CreateMeasurementResponse> PostMeasurement(CreateMeasurementRequest m) =>
            Request<CreateMeasurementResponse>(HttpType.Post, $"{BaseUrl}/measurements", body: m);

        /// <summary>
        /// Posted as a measurement of type "missing_data".
        /// </summary>
        public async Task<CreateMeasurementResponse?> PostMissingValue(string nodeId, string reason, DateTimeOffset createdAt, string routeId) =>
            await PostMeasurement(new CreateMeasurementRequest
            {
                RequestID = Guid.NewGuid().ToString(),
                Measurements = new List<MeasurementRequest> { CreateMeasurementRequest.ToRequest(nodeId, reason, createdAt, routeId) }
            });
    }
}
