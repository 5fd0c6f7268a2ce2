/*
 * Declares the login lifecycle. It covers password login, MSAL token login, refresh, session
 * resume, the new-password challenge, the forgot-password steps, logout and authentication
 * requests. It also exposes the current credentials and refreshes hierarchy access for a query
 * name.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Interfaces;

namespace BrilaNor.Core.Services
{
	public interface IAuthService
	{
		IAuthCredentials CurrentCredentials { get; }
		public bool IsLoggedInWithMsal { get; }

		Task<bool> Login(string username, string password);
		Task<bool> RefreshLogin(string password);
		Task<IUser> ResumeUserSession();
		Task CompleteSignInChallenge(string username, string newPassword);
		Task InitiateForgotPassword(string email);
		/// <summary>
		/// Takes the code, the new password and the email, while InitiateForgotPassword takes only
		/// the email.
		/// </summary>
		Task CompleteForgotPassword(string code, string password, string email);
		Task Logout();
		Task<bool> RequestAuthentication();
		Task<List<HierarchyAccessNode>> RefreshHierarchyAccess(string queryName);
		/// <summary>
		/// resetSelectedCompany is passed explicitly on each MSAL login.
		/// </summary>
		Task<bool> LoginWithMsalToken(string msalToken, bool resetSelectedCompany);
	}
}
