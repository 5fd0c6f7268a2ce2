/*
 * Builds paths inside the app data directory for a shared master database, a per-user database
 * named after the user's email, and a log database.
 */
using Microsoft.Maui.Storage;
using BrilaNor.Core.Interfaces;

namespace BrilaNor.Core.Services;

public class SQLiteDatabaseSourceProvider : ISQLiteDatabaseSourceProvider
{
    public string MasterDatabaseName => Path.Combine(FileSystem.AppDataDirectory, "brilanor-master.db3");
    public string GetDatabaseName(string userEmail)
    {
        string databaseName = $"{userEmail}.db3";
        databaseName = databaseName.Replace("/", ""); //removing all "/" because its incompatible with filepath
        return Path.Combine(FileSystem.AppDataDirectory, databaseName);
    }

    public string LogDatabaseName => Path.Combine(FileSystem.AppDataDirectory, "logs.db3");
}
