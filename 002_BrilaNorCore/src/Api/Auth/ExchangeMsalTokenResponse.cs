namespace BrilaNor.Core.Api.Auth
{
    /// <summary>
    /// Backend tokens for a Microsoft sign-in; no refresh token is given.
    /// </summary>
    public class ExchangeMsalTokenResponse
    {
        public string IdentityToken { get; set; }
        public string AccessToken { get; set; }
    }
}
