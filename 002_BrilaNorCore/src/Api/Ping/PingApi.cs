using BrilaNor.Core.Api.Utils;
using Foundation;

namespace BrilaNor.Core.Api.Ping
{
    public class PingApi : ApiBase, IPingApi
    {
        public PingApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        /// <summary>
        /// Never throws: any failure, a timeout after 7 seconds included, gives false.
        /// </summary>
        public async Task<bool> Ping()
        {
            try
            {
                await Request<NoResponse>(HttpType.Get, $"{BaseUrl}/ping", namedHttpClient: NamedHttpClient.SevenSecondsTimeout);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
