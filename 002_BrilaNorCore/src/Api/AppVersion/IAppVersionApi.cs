/*
 * Contract for fetching the app version response, which may be null.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.AppVersion
{
    public interface IAppVersionApi
    {
        Task<AppVersionApi.AppVersionResponse?> GetAppVersion();
    }
}
