/*
 * Adds typed access to one SQLite table on top of the non-generic repository base. Each call goes
 * through Connection, which selects either the master or the user database connection.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.SQLite;

public class SQLiteDbRepositoryBase<T> : SQLiteDbRepositoryBase where T : class, new()
{
    /// <summary>
    /// Uses the user database connection unless IsMaster() returns true, in which case it uses the
    /// master connection.
    /// </summary>
    protected SQLiteAsyncConnection Connection
    {
        get
        {
            if (!IsMaster())
            {
                return base.DatabaseConnectionHolder;
            }

            return base.MasterDatabaseConnectionHolder.Value;
        }
    }

    /// <summary>
    /// Loads every row of T's table into memory, with no filter or paging.
    /// </summary>
    protected async Task<List<T>> GetAll()
    {
        return await Connection.Table<T>().ToListAsync().ConfigureAwait(continueOnCapturedContext: false);
    }

    protected SQLiteDbRepositoryBase(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService)
        : base(databaseSourceProvider, objectFileRepository, sessionUserService)
    {
    }
}
