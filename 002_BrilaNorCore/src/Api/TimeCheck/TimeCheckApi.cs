using Foundation;

namespace BrilaNor.Core.Api.TimeCheck
{
    /// <summary>
    /// Compares the device clock with the server's; asked before sign-in, so sent without a token.
    /// </summary>
    public class TimeCheckApi : ApiBase, ITimeCheckApi
    {
        /// <summary>
        /// Tokens are refreshed 5 minutes before they expire, so a larger offset breaks sign-in.
        /// </summary>
        private static readonly TimeSpan AllowedOffset = TimeSpan.FromMinutes(5);

        public TimeCheckApi(IHttpClientFactory httpClientFactory, ILogger logger)
            : base(httpClientFactory, null, logger, false)
        { }

        public async Task<bool> GetIsTimeOK()
        {
            var response = await Request<TimeResponse>(HttpType.Get, $"{BaseUrl}/time");
            var offset = DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeMilliseconds(response.ServerTime);
            return offset.Duration() <= AllowedOffset;
        }

        private class TimeResponse
        {
            public long ServerTime { get; set; }
        }
    }
}
