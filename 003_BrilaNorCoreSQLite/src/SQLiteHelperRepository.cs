/*
 * Starts up and maintains the SQLite repositories. It upgrades the user database, runs Init on the
 * master, user and log repositories, and clears ghost route data. Repositories are resolved from
 * CoreIocContainer at call time, so they must already be registered.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite.Repositories;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.SQLite.Versions;
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.SQLite;

public class SQLiteHelperRepository : SQLiteDbRepositoryBase, ISQLiteHelperRepository
{
    public SQLiteHelperRepository(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService) : base(databaseSourceProvider, objectFileRepository, sessionUserService)
    {
    }

    public async Task Upgrade()
    {
        // The upgrade runs against the user database connection, not the master one.
        await Upgrader.Upgrade(DatabaseConnectionHolder).ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task InitMasterRepositories()
    {
        // Each type is resolved in turn, and each Init is awaited before the next starts. Types
        // that do not resolve to an SQLiteDbRepositoryBase are skipped silently.
        foreach (Type masterRepository in SQLiteUtils.MasterRepositories)
        {
            if (CoreIocContainer.Resolve(masterRepository) is SQLiteDbRepositoryBase sQLiteDbRepositoryBase)
            {
                await sQLiteDbRepositoryBase.Init().ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    /// <summary>
    /// The log repository is initialised with the log database name instead of going through the
    /// repository base.
    /// </summary>
    public void InitLogRepository()
    {
        CoreIocContainer.Resolve<IDbLogRepository>().Init(sqLiteDatabaseSourceProvider.LogDatabaseName);
    }

    public async Task InitUserRepositories()
    {
        foreach (Type userRepository in SQLiteUtils.UserRepositories())
        {
            if (CoreIocContainer.Resolve(userRepository) is SQLiteDbRepositoryBase sQLiteDbRepositoryBase)
            {
                await sQLiteDbRepositoryBase.Init().ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    /// <summary>
    /// Runs the three deletions one after another. If one throws, the later repositories are not
    /// cleaned.
    /// </summary>
    public async Task CleanGhostRoute()
    {
        await CoreIocContainer.Resolve<ISQLiteHierarchyRepository>().DeleteGhostRouteData().ConfigureAwait(continueOnCapturedContext: false);
        await CoreIocContainer.Resolve<ISQLiteAlarmThresholdRepository>().DeleteGhostRouteData().ConfigureAwait(continueOnCapturedContext: false);
        await CoreIocContainer.Resolve<ISQLiteSensorSettingsRepository>().DeleteGhostRouteData().ConfigureAwait(continueOnCapturedContext: false);
    }
}
