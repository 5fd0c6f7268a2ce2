/*
 * Names the master and log databases, and derives each user's database name from an email.
 */
namespace BrilaNor.Core.Interfaces
{
    /// Provides database source names
    public interface ISQLiteDatabaseSourceProvider
    {
        string MasterDatabaseName { get; }
        string GetDatabaseName(string userEmail);
        string LogDatabaseName { get; }
    }
}
