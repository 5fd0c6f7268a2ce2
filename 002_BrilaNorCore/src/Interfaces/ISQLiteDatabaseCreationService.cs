using System.Threading.Tasks;

namespace BrilaNor.Core.Interfaces
{
    /// <summary>
    /// Service for handling the creation of SQLite databases
    /// </summary>
    public interface ISQLiteDatabaseCreationService
    {
        Task CreateMasterTables();
        /// <summary>
        /// Keeps user tables aside before they are recreated.
        /// </summary>
        void BackupUserTables();
        void CreateLogTables();
        Task CreateUserTables();
    }
}
