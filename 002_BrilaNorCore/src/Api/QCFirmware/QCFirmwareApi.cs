using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Models;
using Foundation;

namespace BrilaNor.Core.Api.QCFirmware
{
    public class QCFirmwareApi : ApiBase, IQCFirmwareApi
    {
        public QCFirmwareApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        public Task<GetQcFirmwareInfo> GetQcFirmwareInfo() =>
            Request<GetQcFirmwareInfo>(HttpType.Get, $"{BaseUrl}/firmware/quickcollect");
    }
}
