/*
 * Posts log records to the backend: the base is built with useAccessToken false, and PostLog sends
 * a LogMessageRequest to BaseUrl plus "/logs" once, with no retry and no response body expected.
 */
using System.Threading.Tasks;
using System.Net.Http;
using BrilaNor.Core.Api.Utils;
using Foundation;

namespace BrilaNor.Core.Api.Logging
{
    public class BraretoLoggingApi : ApiBase, IBraretoLoggingApi
    {
        public BraretoLoggingApi(
            IHttpClientFactory httpClientFactory,
            IAuthTokenProvider authTokenProvider,
            ILogger logger) : base(httpClientFactory, authTokenProvider, logger, useAccessToken: false)
        { }

        public Task PostLog(LogMessageRequest req) =>
            Request<NoResponse>(HttpType.Post, BaseUrl + "/logs", noRetry: true, body: req, namedHttpClient: NamedHttpClient.Default);
    }
}
