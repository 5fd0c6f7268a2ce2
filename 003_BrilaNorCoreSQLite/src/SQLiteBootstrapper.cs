/*
 * Registers each SQLite repository interface with its implementation in the dependency-injection
 * container, plus the log repository from the LogDb namespace, all as singletons. Bootstrap has to
 * run on the service collection before the provider is built. After that, each resolution of an
 * interface returns the same instance for the container's lifetime. The interfaces listed in
 * SQLiteUtils are only resolvable because they are registered here.
 */
using Microsoft.Extensions.DependencyInjection;
using BrilaNor.Core.SQLite.LogDb;
using BrilaNor.Core.SQLite.Repositories;

namespace BrilaNor.Core.SQLite;

public static class SQLiteBootstrapper
{
    public static void Bootstrap(IServiceCollection services)
    {
        // AddSingleton appends rather than replaces, so calling Bootstrap twice leaves duplicate
        // registrations. Resolving a single service then returns the last one registered.
        services.AddSingleton<ISQLiteUserRepository, SQLiteUserRepository>();
        services.AddSingleton<ISQLiteRoutesRepository, SQLiteRoutesRepository>();
        services.AddSingleton<ISQLiteSettingsRepository, SQLiteSettingsRepository>();
        services.AddSingleton<ISQLiteRoutePointRepository, SQLiteRoutePointRepository>();
        services.AddSingleton<ISQLiteUserSettingsRepository, SQLiteUserSettingsRepository>();
        services.AddSingleton<ISQLiteAlarmThresholdRepository, SQLiteAlarmThresholdRepository>();
        services.AddSingleton<ISQLiteRouteTemplatesRepository, SQLiteRouteTemplatesRepository>();
        services.AddSingleton<ISQLiteAuthCredentialsRepository, SQLiteAuthCredentialsRepository>();
        services.AddSingleton<ISQLiteSensorSettingsRepository, SQLiteSensorSettingsRepository>();
        services.AddSingleton<ISQLiteMeasurementRepository, SQLiteMeasurementRepository>();
        services.AddSingleton<ISQLiteHierarchyRepository, SQLiteHierarchyRepository>();
        services.AddSingleton<ISQLiteMetadataRepository, SQLiteMetadataRepository>();
        services.AddSingleton<ISQLiteFileInfoRepository, SQLiteFileInfoRepository>();
        services.AddSingleton<ISQLiteObjectRepository, SQLiteObjectRepository>();
        services.AddSingleton<ISQLiteHelperRepository, SQLiteHelperRepository>();
        services.AddSingleton<ISQLiteHierarchyAccessRepository, SQLiteHierarchyAccessRepository>();
        services.AddSingleton<ISQLiteCustomNodeIdRepository, SQLiteCustomNodeIdRepository>();
        services.AddSingleton<ISQLiteAdHocRouteHierarchyRepository, SQLiteAdHocRouteHierarchyRepository>();
        services.AddSingleton<ISQLiteFilterRepository, SQLiteFilterRepository>();
        services.AddSingleton<ISQLiteRouteTemplatePointRepository, SQLiteRouteTemplatePointRepository>();
        // IDbLogRepository is registered here but appears in neither list in SQLiteUtils.
        services.AddSingleton<IDbLogRepository, DbLogRepository>();
    }
}
