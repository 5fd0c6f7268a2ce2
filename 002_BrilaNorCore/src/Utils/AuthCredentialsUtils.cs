/*
 * Extracts the company id claim from the credentials' identity token. It returns null when the
 * token cannot be parsed.
 */
using System.Security.Claims;
using Microsoft.IdentityModel.JsonWebTokens;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Interfaces;

namespace BrilaNor.Core.Utils
{
    public static class AuthCredentialsUtils
    {
        public static string GetHomeCompanyId(this IAuthCredentials credentials)
        {
            if (!BraretoJwtToken.TryParse(credentials.IdentityToken, out var token)) return null;
            
            return token.BraretoCompanyId;
        }
    }
}
