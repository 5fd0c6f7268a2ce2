/*
 * Each call posts one JSON object built from its arguments to a path under AuthBaseUrl and returns
 * the answer as data. Every call sets noRetry, so a 401 is thrown straight away, without a token
 * refresh or a second attempt.
 */
using BrilaNor.Core.Api.Utils;
using Foundation;

namespace BrilaNor.Core.Api.Auth
{
    /// <summary>
    /// Sign-in calls, made before a user is signed in, so no token provider: they carry no token
    /// and keep AuthTokenProvider -> AuthService -> this API free of a cycle.
    /// </summary>
    public class BraretoAuthApi : ApiBase, IBraretoAuthApi
    {
        public BraretoAuthApi(IHttpClientFactory httpClientFactory, ILogger logger)
            : base(httpClientFactory, null, logger, false)
        { }

        /// <summary>
        /// The answer holds either tokens or a challenge in Data.Challenge, and
        /// CompleteSignInChallenge must answer that challenge before any tokens are given.
        /// </summary>
        public Task<BraretoAuthResponse> InitiateSignIn(string username, string password) =>
            Request<BraretoAuthResponse>(HttpType.Post, $"{AuthBaseUrl}/sign-in", noRetry: true, body: new { Username = username, Password = password });

        /// <summary>
        /// This uses the same endpoint as the password sign-in. The RefreshToken of the answer may
        /// be null on this path.
        /// </summary>
        public Task<BraretoAuthResponse> InitiateSignIn(string refreshToken) =>
            Request<BraretoAuthResponse>(HttpType.Post, $"{AuthBaseUrl}/sign-in", noRetry: true, body: new { RefreshToken = refreshToken });

        /// <summary>
        /// The challenge's Type is sent back with the username. newPassWord defaults to null and is
        /// then sent as null.
        /// </summary>
        public Task<BraretoAuthResponse> CompleteSignInChallenge(AuthChallenge challenge, string username, string? newPassWord = null) =>
            Request<BraretoAuthResponse>(HttpType.Post, $"{AuthBaseUrl}/sign-in/challenge", noRetry: true,
                body: new { ChallengeType = challenge.Type, Username = username, NewPassword = newPassWord });

        /// <summary>
        /// This is the first of two reset steps and takes only the email.
        /// CompleteForgotPasswordRequest then sends the code with the new password and the same
        /// email.
        /// </summary>
        public Task InitiateForgotPasswordRequest(string email) =>
            Request<NoResponse>(HttpType.Post, $"{AuthBaseUrl}/forgot-password", noRetry: true, body: new { Email = email });

        public Task CompleteForgotPasswordRequest(string code, string password, string email) =>
            Request<NoResponse>(HttpType.Post, $"{AuthBaseUrl}/forgot-password/confirm", noRetry: true, body: new { Code = code, Password = password, Email = email });

        /// <summary>
        /// This trades a Microsoft sign-in token for the backend's identity and access tokens.
        /// </summary>
        public Task<ExchangeMsalTokenResponse> ExchangeMsalToken(string msalToken) =>
            Request<ExchangeMsalTokenResponse>(HttpType.Post, $"{AuthBaseUrl}/msal-exchange", noRetry: true, body: new { MsalToken = msalToken });
    }
}
