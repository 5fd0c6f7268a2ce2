/*
 * Looks up or creates stored sign-in credentials keyed by username, holding the id, access and
 * refresh tokens.
 */
using BrilaNor.Core.Models.Interfaces;

namespace BrilaNor.Core.SQLite;

/// <summary>
/// Provide credential storage
/// </summary>
public interface ISQLiteAuthCredentialsRepository
{
	Task<IAuthCredentials> GetByUsername(string username);
	Task<IAuthCredentials> CreateCredentials(string username, string idToken, string accessToken, string refreshToken);
}
