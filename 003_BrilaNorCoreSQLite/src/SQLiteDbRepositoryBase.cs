/*
 * Base for SQLite repositories that holds two kinds of connection: one lazily opened master
 * database and one connection per active user, keyed by that user's email. Derived classes reach
 * the user database through DatabaseConnectionHolder, which reads the session user on every
 * access. The same instance therefore switches databases as the active user changes. Connections
 * are cached in a dictionary guarded by a lock, and they stay open until Dispose closes them and
 * empties the cache.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite.Versions;
using BrilaNor.Core.Utils;
using System.Diagnostics;
using SQLite;

namespace BrilaNor.Core.SQLite;

public class SQLiteDbRepositoryBase : IDisposable
{
    /// <summary>
    /// Created on the first Value access from the provider's MasterDatabaseName, with the same open
    /// flags as user connections.
    /// </summary>
    protected readonly Lazy<SQLiteAsyncConnection> MasterDatabaseConnectionHolder;
    protected ISQLiteDatabaseSourceProvider sqLiteDatabaseSourceProvider;
    protected IObjectFileRepository objectFileRepository;
    private readonly ISessionUserService svc;

    /// <summary>
    /// Throws when there is no active user or the email is null or empty, so any user-database
    /// access needs a signed-in user first.
    /// </summary>
    protected SQLiteAsyncConnection DatabaseConnectionHolder
    {
        get
        {
            var userEmail = svc.ActiveUser?.Email;
            if (!string.IsNullOrEmpty(userEmail))
            {
                return GetOrCreateConnection(userEmail);
            }

            throw new Exception("no database connection could be created because there is no active user");
        }
    }

    /// <summary>
    /// Holding the lock across the lookup and the add makes them one step, so two threads asking
    /// for the same email share one connection instead of opening two.
    /// </summary>
    private SQLiteAsyncConnection GetOrCreateConnection(string userEmail)
    {
        lock (connectionsByUser)
        {
            if (!connectionsByUser.TryGetValue(userEmail, out var existingConnection))
            {
                var databaseName = sqLiteDatabaseSourceProvider.GetDatabaseName(userEmail);
                const SQLiteOpenFlags flags =
                    SQLiteOpenFlags.ReadWrite | // open the database in read/write mode
                    SQLiteOpenFlags.Create | // create the database if it doesn't exist
                    SQLiteOpenFlags.FullMutex |
                    SQLiteOpenFlags.SharedCache; // enable multi-threaded database access
                // The third argument is sqlite-net's storeDateTimeAsTicks, and tracing is switched
                // off with a no-op tracer.
                var connection = new SQLiteAsyncConnection(databaseName, flags, true)
                {
                    Tracer = _ => { },
                    Trace = false,
                };
                connectionsByUser.Add(userEmail, connection);
                return connection;
            }

            return existingConnection;
        }
    }

    /// <summary>
    /// Uses the default ordinal, case-sensitive string comparer, so emails that differ only in case
    /// get separate connections.
    /// </summary>
    private readonly Dictionary<string, SQLiteAsyncConnection> connectionsByUser = new();

    protected SQLiteDbRepositoryBase(ISQLiteDatabaseSourceProvider databaseSourceProvider,
        IObjectFileRepository objectFileRepository,
        ISessionUserService svc)
    {
        sqLiteDatabaseSourceProvider = databaseSourceProvider;
        this.objectFileRepository = objectFileRepository;
        this.svc = svc;

        MasterDatabaseConnectionHolder = new Lazy<SQLiteAsyncConnection>(() =>
        {
            var dbConnection = new SQLiteAsyncConnection(sqLiteDatabaseSourceProvider.MasterDatabaseName,
                SQLiteOpenFlags.ReadWrite | // open the database in read/write mode
                SQLiteOpenFlags.Create | // create the database if it doesn't exist
                SQLiteOpenFlags.FullMutex |
                SQLiteOpenFlags.SharedCache, // enable multi-threaded database access
                true);
            return dbConnection;
        });
    }

    /// <summary>
    /// Checking IsValueCreated first avoids opening the master database only to close it.
    /// </summary>
    public void Dispose()
    {
        lock (connectionsByUser)
        {
            foreach (var existingConnection in connectionsByUser.Values)
            {
                existingConnection.CloseAsync();
            }

            connectionsByUser.Clear();

            if (MasterDatabaseConnectionHolder.IsValueCreated)
                // the lazy connection was initialized, close it
                MasterDatabaseConnectionHolder.Value.CloseAsync();
        }
    }

    /// <summary>
    /// Default hook that completes at once; derived repositories can override it.
    /// </summary>
    public virtual Task Init()
    {
        return Task.CompletedTask;
    }

    protected virtual bool IsMaster()
    {
        return false;
    }

    /// <summary>
    /// Stamps the active user's database with Versions.Latest, so Upgrader will later select no
    /// migrations for it.
    /// </summary>
    public async Task SetUserVersionLatest()
    {
        await DatabaseConnectionHolder.SetUserVersionAsync(Versions.Versions.Latest).ConfigureAwait(false);
    }
}
