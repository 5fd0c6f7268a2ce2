/*
 * Query sends every operation as one JSON body and reads the answer as a dictionary keyed by
 * top-level field, returning only the field that the operation names. The subtree and routes
 * queries share NodeFragment, which is appended to their text. Their assetImages and
 * additionalFiles flags feed the @include directives, so a false flag leaves those fields out of
 * the answer. Errors win over data, so any error throws even when data came with it.
 */
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Models;
using Foundation;

namespace BrilaNor.Core.Api.GraphQL
{
    /// <summary>
    /// POSTs {operationName, query, variables} to {BaseUrl}/graphql and reads the one field of
    /// "data" the operation asks for; "errors" throw GraphQLException.
    /// </summary>
    public partial class GraphQLApi : ApiBase, IGraphQLApi
    {
        /// <summary>
        /// This is a format string, so doubled braces become single ones after string.Format. For
        /// example, "loginGetAccessList" gives "query loginGetAccessList { accessList { ... } }".
        /// </summary>
        private const string AccessListQuery = @"query {0} {{
  accessList {{ id parentId nodeType label }}
}}";

        /// <summary>
        /// This text is joined, not formatted, so its braces stay single.
        /// </summary>
        private const string SubtreeQuery = @"query getSubtreeV2($nodeId: ID!, $assetImages: Boolean!, $additionalFiles: Boolean!) {
  subtree(nodeId: $nodeId) { ...node }
}
" + NodeFragment;

        private const string RoutesQuery = @"query getRoutesV2($plantId: ID!, $assetImages: Boolean!, $additionalFiles: Boolean!) {
  routes(plantId: $plantId) {
    hierarchy { ...node }
    instances { id name templateId dueDate createdAt status pointOrder { id } }
    rewalkables { id name pointOrder { id } }
  }
}
" + NodeFragment;

        private const string FeatureFlagsQuery = @"query getFeatureFlags {
  featureFlags
}";

        /// <summary>
        /// A node field that is missing from this fragment is never returned and stays at its
        /// default after deserialization.
        /// </summary>
        private const string NodeFragment = @"fragment node on Node {
  id parentId type label description createdAt criticality orientation position
  shafts { id rpm }
  measurementType inspectionType unit
  choices { answer instruction status }
  visualization { type minValue maxValue }
  alarm { type outerHigh innerHigh innerLow outerLow }
  lubricantQuantity { value unit }
  lubricant lubricateInstructions lubricationActivityAssetState
  metadata { key value }
  config {
    externalSensorUsage configId versionId sampleRate sampleAmount envelopeSelectionBand viewSignal
    yAxisUnit xAxisUnit yAxisDisplay inputRange detectionType highPassFilter windowType temperature
    externalSensorUnit externalSensorSensitivity externalSensorICP
  }
  assetImage @include(if: $assetImages) { tags lastModified nodeId fileId contentUrl metadata }
  additionalFiles @include(if: $additionalFiles) { fileID fileName lastModified contentLength contentType url }
}";

        public GraphQLApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        /// <summary>
        /// queryName is the operation name, "loginGetAccessList" or "hierarchyGetAccessList".
        /// </summary>
        public Task<List<HierarchyAccessNode>> GetAccessNodes(string queryName, CancellationToken token) =>
            Query<List<HierarchyAccessNode>>(queryName, string.Format(AccessListQuery, queryName), new { }, "accessList", token);

        /// <summary>
        /// The property names of the anonymous object must match the query's $nodeId, $assetImages
        /// and $additionalFiles.
        /// </summary>
        public Task<List<GraphQLNodeV2>> GetSubtreeV2(string nodeId, bool assetImages, bool additionalFiles, CancellationToken cancellationToken) =>
            Query<List<GraphQLNodeV2>>("getSubtreeV2", SubtreeQuery, new { nodeId, assetImages, additionalFiles }, "subtree", cancellationToken);

        public Task<RoutesResponseV2> GetRoutesV2(string plantId, bool assetImages, bool additionalFiles, CancellationToken cancellationToken) =>
            Query<RoutesResponseV2>("getRoutesV2", RoutesQuery, new { plantId, assetImages, additionalFiles }, "routes", cancellationToken);

        public Task<GraphQLFeatureFlags> GetFeatureFlags(CancellationToken token) =>
            Query<GraphQLFeatureFlags>("getFeatureFlags", FeatureFlagsQuery, new { }, "featureFlags", token);

        /// <summary>
        /// The operation name, the query text and the variables form the POST body sent to
        /// {BaseUrl}/graphql on the default client. field selects the top-level key of "data".
        /// </summary>
        private async Task<T> Query<T>(string operationName, string query, object variables, string field, CancellationToken cancellationToken)
        {
            var response = await Request<GraphQLResponse<T>>(new HttpRequest(HttpType.Post, $"{BaseUrl}/graphql", NamedHttpClient.Default)
            {
                Body = new { operationName, query, variables },
                CancellationToken = cancellationToken
            });

            // A null response, from an empty body, skips this check.
            if (response?.Errors?.Count > 0)
            {
                // For example, the error messages "A" and "B" become "A; B".
                throw new GraphQLException(string.Join("; ", response.Errors.Select(error => error.Message)));
            }

            // A missing response, missing data or a missing field gives default.
            return response?.Data != null && response.Data.TryGetValue(field, out var value) ? value : default;
        }

        private class GraphQLResponse<T>
        {
            /// <summary>
            /// Keyed by top-level field name, such as "subtree" or "routes".
            /// </summary>
            public Dictionary<string, T> Data { get; set; }
            public List<GraphQLError> Errors { get; set; }
        }

        private class GraphQLError
        {
            public string Message { get; set; }
        }
    }
}
