/*
 * Sign-in contract. Sign-in starts from a username and password or from a refresh token, and may
 * return a challenge that is completed with the username and an optional new password.
 * Forgot-password runs as a request step, then a completion step with a code; an MSAL token can
 * also be exchanged.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.Auth
{
    public interface IBraretoAuthApi
    {
        Task<BraretoAuthResponse> InitiateSignIn(string username, string password);
        Task<BraretoAuthResponse> InitiateSignIn(string refreshToken);
        Task<BraretoAuthResponse> CompleteSignInChallenge(AuthChallenge challenge, string username, string? newPassWord = null);
        Task InitiateForgotPasswordRequest(string email);
        Task CompleteForgotPasswordRequest(string code, string password, string email);
        Task<ExchangeMsalTokenResponse> ExchangeMsalToken(string msalToken);
    }
}
