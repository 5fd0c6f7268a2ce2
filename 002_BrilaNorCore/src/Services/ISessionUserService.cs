/*
 * Holds the active user and the selected company id, sets or clears the user with a logger, and
 * checks refresh-token expiry.
 */
using Foundation;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services
{
    public interface ISessionUserService
    {
        IUser ActiveUser { get; }
        void SetActiveUser(IUser user, Foundation.ILogger logger);
        void ClearActiveUser(Foundation.ILogger logger);
        Task<bool> HasActiveUserRefreshTokenExpired();

        public string CurrentlySelectedCompanyId { get; set; }
    }
}
