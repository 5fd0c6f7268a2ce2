/*
 * Keeps string settings as key-value rows in the settings table and builds two features on it: a
 * per-email refresh-token timestamp and the last active username. Keys for these features start
 * with reserved double-underscore prefixes, so they share the table with ordinary keys. Every
 * insert goes through AddOrUpdate and every read through GetById.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.SQLite.Repositories
{
    public class SQLiteSettingsRepository : SQLiteDbRepositoryBase<SQLiteSetting>, ISQLiteSettingsRepository
    {
        private const string LAST_ACTIVE_USERNAME = "__last_active_username__";
        private const string TOKEN_TIMESTAMP = "__token_timestamp__";

        public SQLiteSettingsRepository(
            ISQLiteDatabaseSourceProvider databaseSourceProvider,
            IObjectFileRepository objectFileRepository,
            ISessionUserService sessionUserService)
            : base(databaseSourceProvider, objectFileRepository, sessionUserService)
        {
        }

        /// <summary>
        /// Answers true; SQLiteUserSettingsRepository overrides this with false.
        /// </summary>
        protected override bool IsMaster()
        {
            return true;
        }

        public override async Task Init()
        {
            await Connection.CreateTableAsync<SQLiteSetting>().ConfigureAwait(false);
        }

        public async Task<bool> AddOrUpdate(ISQLiteSetting setting)
        {
            var rowsAffected = await Connection.InsertOrReplaceAsync(setting.FromInterface()).ConfigureAwait(false);
            return rowsAffected > 0;
        }

        public async Task<ISQLiteSetting> GetById(string id)
        {
            // Null when no row has this key.
            return await Connection.Table<SQLiteSetting>().FirstOrDefaultAsync(x => x.Key == id).ConfigureAwait(false);
        }

        public async Task<bool> DeleteById(string id)
        {
            var rowsAffected = await Connection.ExecuteAsync("DELETE FROM settings WHERE key = ?", id).ConfigureAwait(false);
            return rowsAffected > 0;
        }

        public async Task UpdateRefreshTokenTimestamp(string email, DateTime timestamp)
        {
            // The key is the prefix followed by the email, so an email u gives
            // __token_timestamp__u.
            var id = TOKEN_TIMESTAMP + email;
            // ToString uses the current culture's default format, which drops fractional seconds
            // from the stored value.
            var setting = new SQLiteSetting
            {
                Key = id,
                Value = timestamp.ToString()
            };
            await AddOrUpdate(setting).ConfigureAwait(false);
        }

        public async Task<DateTime> GetRefreshTokenTimestamp(string email)
        {
            var id = TOKEN_TIMESTAMP + email;
            var val = await GetById(id).ConfigureAwait(false);
            if (val == null)
            {
                return DateTime.MinValue;
            }

            // Parsing also uses the current culture; a missing row or unparsable text both give
            // DateTime.MinValue.
            return DateTime.TryParse(val.Value, out var dateTime) ? dateTime : DateTime.MinValue;
        }

        public async Task<bool> SetActiveUsername(string email)
        {
            var setting = new SQLiteSetting
            {
                Key = LAST_ACTIVE_USERNAME,
                Value = email
            };
            return await AddOrUpdate(setting).ConfigureAwait(false);
        }

        public Task ResetActiveUsername()
        {
            // Deletes the row, so GetActiveUsername then returns null.
            return DeleteById(LAST_ACTIVE_USERNAME);
        }

        public async Task<string> GetActiveUsername()
        {
            var setting = await GetById(LAST_ACTIVE_USERNAME).ConfigureAwait(false);
            var value = setting?.Value;
            // A stored empty string is reported as null, the same as a missing row.
            return string.IsNullOrEmpty(value) ? null : value;
        }

    }
}
