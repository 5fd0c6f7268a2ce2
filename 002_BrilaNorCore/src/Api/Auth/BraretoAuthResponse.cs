namespace BrilaNor.Core.Api.Auth
{
    /// <summary>
    /// Answer of a sign-in step: either tokens, or a challenge the user must answer first.
    /// </summary>
    public class BraretoAuthResponse
    {
        public BraretoAuthData Data { get; set; }
    }

    public class BraretoAuthData
    {
        /// <summary>
        /// Null (or with an empty Type) when sign-in succeeded.
        /// </summary>
        public AuthChallenge? Challenge { get; set; }
        public BraretoAuthTokens Tokens { get; set; }
    }

    public class BraretoAuthTokens
    {
        public string IdentityToken { get; set; }
        public string AccessToken { get; set; }
        /// <summary>
        /// May be missing when signing in with a refresh token.
        /// </summary>
        public string? RefreshToken { get; set; }
    }

    /// <summary>
    /// Type is e.g. "NEW_PASSWORD_REQUIRED" or "EULA_ACCEPTANCE_REQUIRED".
    /// </summary>
    public class AuthChallenge
    {
        public string Type { get; set; }
    }
}
