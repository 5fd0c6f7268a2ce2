/*
 * Gives API clients the auth service's current tokens and a way to refresh them. Tokens are read
 * from CurrentCredentials on every call, so a refresh shows up immediately.
 */
using System;
using BrilaNor.Core.Api.Utils;
using System.Threading.Tasks;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services
{
    public class AuthTokenProvider : IAuthTokenProvider
    {
        private readonly IAuthService authService;

        public AuthTokenProvider(IAuthService authService)
        {
            this.authService = authService;
        }
        
        public string GetIdentityToken()
        {
            return authService.CurrentCredentials?.IdentityToken;
        }

        public string GetAccessToken()
        {
            return authService.CurrentCredentials?.AccessToken;
        }

        public Task<bool> RefreshToken()
        {
            // Unlike RefreshToken_NoThrows_ForRetryPolicy, exceptions from RequestAuthentication
            // reach the caller.
            return authService.RequestAuthentication();
        }

        /// <summary>
        /// Any exception becomes false, including SwitchedMsalUserException and
        /// BraretoRoleException.
        /// </summary>
        public async Task<bool> RefreshToken_NoThrows_ForRetryPolicy()
        {
            try
            {
                return await authService.RequestAuthentication();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing or undecodable identity token counts as expired. A token with no expiry claim
        /// counts as valid.
        /// </summary>
        public bool IsTokenExpired()
        {
            var token = GetIdentityToken();
            if (string.IsNullOrEmpty(token))
            {
                return true;
            }

            var decoder = new BraretoJwtToken();
            try
            {
                if (!decoder.Decode(token))
                {
                    return true;
                }
            }
            catch (Exception _)
            {
                return true;
            }
            
            // Expiry is in Unix seconds: with expiry 10,000 this returns true from 9,700 onward.
            var expiry = decoder.Expiry;
            if (expiry.HasValue)
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var refreshed = expiry - 300; // refresh tokens 5 minutes early
                if (now >= refreshed)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
