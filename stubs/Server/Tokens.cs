// Stand-in for the app's backend: the tokens its sign-in issues. JWTs with the claims the app
// reads, signed with a fixed HMAC key of the stand-in (the app does not check the signature).
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using BrilaNor.Core.Api.Auth;

namespace BrilaNor.StubServer;

/// <summary>
/// Issues identity, access and refresh tokens and remembers them, so API calls are accepted only
/// with a token issued here and not yet expired.
/// </summary>
internal sealed class Tokens
{
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("backend stand-in signing key, not a secret");

    private readonly object sync = new();
    private readonly Dictionary<string, (SeedUser User, DateTimeOffset Expires)> issued = new();
    private readonly Dictionary<string, SeedUser> refreshTokens = new();

    /// <summary>
    /// The refresh token is left out (null) when withRefreshToken is false.
    /// </summary>
    public BraretoAuthTokens Issue(SeedUser user, TimeSpan lifetime, bool withRefreshToken)
    {
        var expires = DateTimeOffset.UtcNow + lifetime;
        var tokens = new BraretoAuthTokens
        {
            IdentityToken = Jwt(user, expires, "id"),
            AccessToken = Jwt(user, expires, "access"),
            RefreshToken = withRefreshToken ? Convert.ToHexString(RandomNumberGenerator.GetBytes(32)) : null
        };
        lock (sync)
        {
            issued[tokens.IdentityToken] = (user, expires);
            issued[tokens.AccessToken] = (user, expires);
            if (tokens.RefreshToken != null) refreshTokens[tokens.RefreshToken] = user;
        }
        return tokens;
    }

    public SeedUser UserOfRefreshToken(string refreshToken)
    {
        lock (sync) return refreshTokens.GetValueOrDefault(refreshToken);
    }

    /// <summary>
    /// The user of "Bearer TOKEN", or null with the reason.
    /// </summary>
    public SeedUser Authenticate(string authorization, out string error)
    {
        const string prefix = "Bearer ";
        error = "missing token";
        if (authorization == null || !authorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;

        (SeedUser User, DateTimeOffset Expires) entry;
        lock (sync)
        {
            if (!issued.TryGetValue(authorization[prefix.Length..].Trim(), out entry))
            {
                error = "unknown token";
                return null;
            }
        }
        if (entry.Expires <= DateTimeOffset.UtcNow)
        {
            error = "token expired";
            return null;
        }
        return entry.User;
    }

    private static string Jwt(SeedUser user, DateTimeOffset expires, string use)
    {
        var header = new JsonObject { ["alg"] = "HS256", ["typ"] = "JWT" };
        var payload = new JsonObject
        {
            ["sub"] = user.Id,
            ["braretoUserId"] = user.Id,
            ["cognito:username"] = user.Username,
            ["braretoEmail"] = user.Email,
            ["braretoStatus"] = user.Status,
            ["braretoName"] = user.Name,
            ["token_use"] = use,
            ["jti"] = Guid.NewGuid().ToString(),
            ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["exp"] = expires.ToUnixTimeSeconds()
        };
        if (user.CompanyId != null) payload["braretoCompanyId"] = user.CompanyId;

        var unsigned = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." +
                       Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return unsigned + "." + Base64Url.EncodeToString(HMACSHA256.HashData(Key, Encoding.UTF8.GetBytes(unsigned)));
    }

    /// <summary>
    /// The claims of a JWT, read without checking it (for the Microsoft sign-in exchange); null
    /// when it is not a JWT.
    /// </summary>
    public static JsonObject ReadClaims(string jwt)
    {
        var parts = jwt?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            return JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject;
        }
        catch (Exception e) when (e is FormatException or System.Text.Json.JsonException)
        {
            return null;
        }
    }
}
