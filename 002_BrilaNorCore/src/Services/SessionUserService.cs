using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Services;

public class SessionUserService : ISessionUserService
{
    private string currentlySelectedCompanyId;
    public string CurrentlySelectedCompanyId
    {
        get => currentlySelectedCompanyId;
        set
        {
            currentlySelectedCompanyId = value;
            // Mirrored into crash debug info so crash reports show the company in use.
            CrashDebugInfo.AddOrUpdate("selectedCompanyId", value);
        }
    }

    /// <summary>
    /// Gets the current user OfflineUser
    /// </summary>
    public IUser ActiveUser { get; private set; }

    /// <summary>
    /// Clear the current user
    /// </summary>
    public void ClearActiveUser(ILogger logger)
    {
        // Captured before clearing so the log can record whose session ended.
        string previousUserId = ActiveUser?.Id;

        // The literal text "null" is stored rather than a null value, to mark an explicit clear.
        CrashDebugInfo.AddOrUpdate("userId", "null");
        CrashDebugInfo.AddOrUpdate("userIdClearedTimestamp", $"{DateTimeOffset.UtcNow:u}");
        CrashDebugInfo.AddOrUpdate("previousUserId", previousUserId);

        ActiveUser = null;

        logger
            .WithParam("previousUserId", previousUserId)
            .WithStackTrace()
            .Info("ClearActiveUser() called");
    }

    /// <summary>
    /// Sets the current user, this should only happen after a successful authentication
    /// </summary>
    /// <param name="user">The user</param>
    public void SetActiveUser(IUser user, ILogger logger)
    {
        string previousUserId = ActiveUser?.Id;

        // Crash info is updated before the property, so it already shows the new id during the
        // assignment.
        CrashDebugInfo.AddOrUpdate("userId", user?.Id);
        CrashDebugInfo.AddOrUpdate("previousUserId", previousUserId);

        ActiveUser = user;

        // A null user or a user without an id counts as a clear, so it gets the cleared timestamp
        // and a log entry.
        if (user is null || user.Id is null)
        {
            CrashDebugInfo.AddOrUpdate("userIdClearedTimestamp", $"{DateTimeOffset.UtcNow:u}");
            logger
                .WithParam("previousUserId", previousUserId)
                .WithParam("userIsNull", user is null)
                .WithStackTrace()
                .Info("SetActiveUser() called with null id");
        }
    }

    /// <summary>
    /// This checks RefreshTokenExpiry of the logged in user. It does not check if the token actually is expired.
    /// </summary>
    /// <returns> true/false if RefreshTokenExpiry has passed</returns>
    public async Task<bool> HasActiveUserRefreshTokenExpired()
    {
        ISQLiteSettingsRepository cache = CoreIocContainer.Resolve<ISQLiteSettingsRepository>();

        if (ActiveUser == null)
        {
            // With no user, callers are treated as needing to sign in again.
            return true; // No user exists, so has refresh token expired should be true for the app.
        }

        DateTime refreshTokenTimestamp = await cache.GetRefreshTokenTimestamp(ActiveUser.Email);
        // Assumes the stored timestamp is in UTC; the token counts as expired only once more than
        // RefreshTokenPeriod has passed.
        TimeSpan diff = DateTime.UtcNow - refreshTokenTimestamp;

        return diff > AuthService.RefreshTokenPeriod;
    }
}
