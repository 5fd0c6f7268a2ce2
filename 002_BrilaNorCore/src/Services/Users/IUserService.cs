/*
 * Declares an async lookup of the last active IUser.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services.Users
{
    public interface IUserService
    {
        Task<IUser> GetLastActiveUser();        
    }
}
