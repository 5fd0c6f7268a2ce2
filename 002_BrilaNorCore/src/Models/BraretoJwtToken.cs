/*
 * Reads claims from a JWT string. Decode parses the token with JwtSecurityToken and flattens its
 * claims into a dictionary from claim type to value, and each property looks up one fixed claim
 * name in that dictionary. TryParse wraps creating an instance and calling Decode. Before a
 * successful Decode, or after a failed one, every property returns null.
 */
using System.IdentityModel.Tokens.Jwt;

namespace BrilaNor.Core.Models;

public class BraretoJwtToken
{
    const string BraretoUserIdKey = "braretoUserId";
    const string CognitoUsernameKey = "cognito:username";
    const string BraretoEmailKey = "braretoEmail";
    const string BraretoStatusKey = "braretoStatus";
    const string BraretoNameKey = "braretoName";
    const string BraretoCompanyIdKey = "braretoCompanyId";
    const string ExpiryKey = "exp";

    IDictionary<string, string> decodedTokenInfo;

    /// <summary>
    /// The out value is always a new instance, even when the result is false; in that case all of
    /// its properties read null.
    /// </summary>
    public static bool TryParse(string token, out BraretoJwtToken braretoJwtToken)
    {
        braretoJwtToken = new BraretoJwtToken();
        return braretoJwtToken.Decode(token);
    }

    public bool Decode(string token)
    {
        // A null token returns false and leaves any earlier decoded claims in place.
        if (token == null)
            return false;

        // The JwtSecurityToken constructor throws on a malformed token, which counts as a failed decode.
        try
        {
            decodedTokenInfo = DecodeToObject(token);
        }
        catch (Exception)
        {
            decodedTokenInfo = null;
        }

        return decodedTokenInfo != null;
    }

    /// <summary>
    /// The exp claim is parsed as a whole number, so a missing or non-numeric value gives null.
    /// </summary>
    public long? Expiry => GetLong(ExpiryKey);
    public string BraretoUserId => GetString(BraretoUserIdKey);
    public string BraretoCompanyId => GetString(BraretoCompanyIdKey);
    public string BraretoEmail => GetString(BraretoEmailKey);
    public string BraretoStatus => GetString(BraretoStatusKey);
    public string BraretoName => GetString(BraretoNameKey);
    public string CognitoUsername => GetString(CognitoUsernameKey);

    string GetString(string key)
    {
        if (decodedTokenInfo == null || !decodedTokenInfo.TryGetValue(key, out string value))
            return null;
        return value;
    }

    long? GetLong(string key)
    {
        if (decodedTokenInfo == null || !decodedTokenInfo.TryGetValue(key, out string value))
        {
            return null;
        }

        // For example, "1700000000" parses, while "1.7e9" fails and gives null.
        if (long.TryParse(value, out var parsedValue))
        {
            return parsedValue;
        }

        return null;
    }

    /// <summary>
    /// TryAdd keeps the first value when a claim type repeats, so a claim with several values shows
    /// only the first of them.
    /// </summary>
    static IDictionary<string, string> DecodeToObject(string token)
    {
        return new JwtSecurityToken(token)
            .Claims
            .Aggregate(new Dictionary<string, string>(), (objects, claim) =>
            {
                objects.TryAdd(claim.Type, claim.Value);
                return objects;
            });
    }
}
