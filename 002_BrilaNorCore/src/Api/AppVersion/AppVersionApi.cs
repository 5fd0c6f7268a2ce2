using Foundation;

namespace BrilaNor.Core.Api.AppVersion
{
    /// <summary>
    /// Asked before sign-in, so sent without a token.
    /// </summary>
    public partial class AppVersionApi : ApiBase, IAppVersionApi
    {
        public AppVersionApi(IHttpClientFactory httpClientFactory, ILogger logger)
            : base(httpClientFactory, null, logger, false)
        { }

        public async Task<AppVersionResponse?> GetAppVersion() =>
            await Request<AppVersionResponse>(HttpType.Get, $"{BaseUrl}/app-version");
    }
}
