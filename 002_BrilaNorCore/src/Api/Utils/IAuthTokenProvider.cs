/*
 * Token source for API calls: identity and access tokens, an expiry check, and two refresh calls,
 * one named as non-throwing for retry policies.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.Utils
{
    public interface IAuthTokenProvider
    {
        string GetIdentityToken();
        string GetAccessToken();
        Task<bool> RefreshToken();
        Task<bool> RefreshToken_NoThrows_ForRetryPolicy();
        bool IsTokenExpired();
    }
}
