/*
 * Reuses the whole settings key-value store, including token timestamps and the active username,
 * changing only the IsMaster answer to false where its parent class answers true.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;

namespace BrilaNor.Core.SQLite.Repositories
{
    public class SQLiteUserSettingsRepository : SQLiteSettingsRepository, ISQLiteUserSettingsRepository
    {
        public SQLiteUserSettingsRepository(
            ISQLiteDatabaseSourceProvider databaseSourceProvider,
            IObjectFileRepository objectFileRepository,
            ISessionUserService sessionUserService)
            : base(databaseSourceProvider, objectFileRepository, sessionUserService)
        {
        }

        protected override bool IsMaster()
        {
            return false;
        }
    }
}
