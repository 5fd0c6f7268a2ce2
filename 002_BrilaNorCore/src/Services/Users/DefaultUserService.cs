/*
 * Restores the last active user by reading the stored active username, an email, from the settings
 * cache and loading the user with that email from the user repository.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services.Users;

public class DefaultUserService : IUserService
{
    private readonly ISQLiteUserRepository sqLiteUserRepository;
    private readonly ISQLiteSettingsRepository cache;

    public DefaultUserService(ISQLiteSettingsRepository cache, ISQLiteUserRepository sqLiteUserRepository)
    {
        this.cache = cache;
        this.sqLiteUserRepository = sqLiteUserRepository;
    }

    public async Task<IUser> GetLastActiveUser()
    {
        string email = await cache.GetActiveUsername().ConfigureAwait(false);
        if (string.IsNullOrEmpty(email))
        {
            // A null or empty stored email returns null without querying the user repository.
            return null;
        }
        return await sqLiteUserRepository.GetByEmail(email).ConfigureAwait(false);
    }
}
