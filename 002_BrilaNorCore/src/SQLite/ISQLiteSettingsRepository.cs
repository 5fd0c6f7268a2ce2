/*
 * Declares async storage of ISQLiteSetting entries by id. It also keeps refresh-token timestamps
 * per email and an active username that can be set, read and reset.
 */
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite
{
    public interface ISQLiteSettingsRepository
    {
        Task<bool> AddOrUpdate(ISQLiteSetting setting);
        Task<ISQLiteSetting> GetById(string id);
        Task<bool> DeleteById(string id);
        Task UpdateRefreshTokenTimestamp(string email, DateTime timestamp);
        Task<DateTime> GetRefreshTokenTimestamp(string email);
        Task<bool> SetActiveUsername(string email);
        Task ResetActiveUsername();
        Task<string> GetActiveUsername();
    }
}
