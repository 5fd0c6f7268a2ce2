/*
 * Declares the storage an auth service uses. It stores users, sets or resets the active user,
 * keeps refresh-token timestamps, stores credentials by username, and replaces hierarchy access
 * nodes.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Interfaces;

namespace BrilaNor.Core.Services
{
	public interface IAuthServiceDbAccess
	{
		Task AddOrUpdateUser(IUser user);
		Task<bool> SetActiveUser(string email);
		Task ResetActiveUser();
		Task UpdateRefreshTokenTimestamp(string email, DateTime timestamp);
		/// <summary>
		/// This overload takes the username and three tokens as strings and returns an
		/// IAuthCredentials. The next overload takes an existing credentials object.
		/// </summary>
		Task<IAuthCredentials> AddOrUpdateCredentials(string username, string idToken, string accessToken, string refreshToken);
		Task AddOrUpdateCredentials(IAuthCredentials credentials);
		Task<IAuthCredentials> GetCredentials(string username);
		Task InsertOrReplaceHierarchyAccess(List<HierarchyAccessNode> nodes);
	}
}
