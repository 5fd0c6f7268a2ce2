/*
 * Sends API requests on behalf of subclasses after making sure the auth token is usable. Each
 * request first asks the token provider whether the token has expired and refreshes it if so. It
 * then hands the request to a Client built from the same factory, provider, logger and
 * access-token flag. A failed refresh is logged as a warning and thrown, so that request is never
 * sent. BaseUrl and AuthBaseUrl give subclasses the shared base addresses.
 */
using Foundation;
using BrilaNor.Core.Api.Utils;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrilaNor.Core.Api
{
    public class ApiBase
    {
        private readonly IClient client;
        private readonly IAuthTokenProvider authTokenProvider;
        private readonly ILogger logger;

        protected ApiBase(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger, bool useAccessToken)
        {
            this.client = new Client(httpClientFactory, authTokenProvider, logger, useAccessToken);
            this.authTokenProvider = authTokenProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Packs the loose arguments into an HttpRequest and routes it through the overload below,
        /// so the token check applies here too.
        /// </summary>
        protected async Task<T> Request<T>(HttpType type, string url, bool noRetry = false, object body = null, string contentType = null, NamedHttpClient namedHttpClient = NamedHttpClient.Default) => await Request<T>(new HttpRequest(type, url, namedHttpClient) { NoRetry = noRetry, Body = body, ContentType = contentType });

        protected async Task<T> Request<T>(HttpRequest req)
        {
            // With no provider the check is skipped and the request goes out unchanged.
            if (authTokenProvider != null && authTokenProvider.IsTokenExpired())
            {
                bool tokenRefreshSuccess = await authTokenProvider.RefreshToken();
                if (!tokenRefreshSuccess)
                {
                    string message = "Failed to refresh token, path: " + (req?.Path ?? "-");
                    logger.Warn(message);
                    throw new Exception(message);
                }
            }

            return await this.client.Request<T>(req);
        }

        protected string BaseUrl
        {
            get
            {
                return Url.InspectApiBaseUrl;
            }
        }

        protected string AuthBaseUrl
        {
            get
            {
                return Url.AuthBaseUrl;
            }
        }
    }
}
