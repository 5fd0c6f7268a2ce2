/*
 * Prepares the app's SQLite databases and backs up user database files. Master tables are created
 * at most once per instance, using an in-memory flag. Log tables are initialized directly. User
 * tables are initialized after an upgrade attempt, whether or not that attempt succeeds. The
 * backup step copies every user .db3 file in the local application data folder to a "-backup"
 * sibling, and never overwrites an existing backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.SQLite;
using Foundation;
using BrilaNor.Core.TinyIoC;
using SQLite;

namespace BrilaNor.Core.Data
{
    public class DatabaseCreationService : ISQLiteDatabaseCreationService
    {
        public DatabaseCreationService(ISQLiteHelperRepository helperRepository)
        {
            this.helperRepository = helperRepository;
        }

        ISQLiteHelperRepository helperRepository { get; }
        /// <summary>
        /// Set only after InitMasterRepositories completes, so a failed initialization is tried
        /// again on the next call.
        /// </summary>
        private bool MasterTablesCreated { get; set; }

        public async Task CreateMasterTables()
        {
            if (MasterTablesCreated) return;

            await helperRepository.InitMasterRepositories();

            MasterTablesCreated = true;
        }

        public void BackupUserTables()
        {
            IEnumerable<string> directoryContents;
            try
            {
                // Enumeration errors end the backup early with no copies made, and nothing is
                // thrown.
                directoryContents = Directory.EnumerateFiles(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)),
                    "*.db3");
            }
            catch (Exception)
            {
                return;
            }

            foreach (var file in directoryContents)
            {
                var filename = Path.GetFileName(file);
                // Skips the log and master databases, and any earlier backups, so backups are
                // never copied again.
                if (filename == "logs.db3" ||
                    filename == "brilanor-master.db3" ||
                    filename.EndsWith("-backup.db3"))
                {
                    continue;
                }

                try
                {
                    var directory = Path.GetDirectoryName(file);
                    var backupFileName = Path.GetFileNameWithoutExtension(file) + "-backup.db3";

                    var backupFilePath = Path.Combine(directory, backupFileName);

                    // For example "route.db3" becomes "route-backup.db3"; if that file already
                    // exists, the first backup is kept.
                    if (File.Exists(backupFilePath)) continue;

                    File.Copy(file, backupFilePath);
                }
                catch (Exception)
                {
                }
            }
        }

        public void CreateLogTables()
        {
            helperRepository.InitLogRepository();
        }

        public async Task CreateUserTables()
        {
            try
            {
                await UpgradeDatabase();
            }
            catch (SQLiteException e)
            {
                // Only SQLiteException is caught here; the error is logged and a
                // DB_MIGRATION_FAILED marker file is written, then user repositories are still
                // initialized.
                CoreIocContainer.Resolve<ILogger>().Error(e, $"error when upgrading database");
                try
                {
                    File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DB_MIGRATION_FAILED"));
                }
                catch (Exception) { }
            }

            await helperRepository.InitUserRepositories();
            await helperRepository.CleanGhostRoute();
        }

        private async Task UpgradeDatabase()
        {
            await helperRepository.Upgrade();
        }
    }
}
