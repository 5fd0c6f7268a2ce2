/*
 * Sorts repository interfaces into a master group and a per-user group. Both properties build a
 * new list on every access, so a caller may change the returned list without affecting later
 * calls.
 */
namespace BrilaNor.Core.SQLite;

public static class SQLiteUtils
{
    public static List<Type> MasterRepositories => new()
    {
        typeof(ISQLiteSettingsRepository), typeof(ISQLiteAuthCredentialsRepository), typeof(ISQLiteUserRepository),
    };

    /// <summary>
    /// Sixteen interfaces; ISQLiteHelperRepository and IDbLogRepository, both registered in
    /// SQLiteBootstrapper, are in neither this list nor MasterRepositories.
    /// </summary>
    public static List<Type> UserRepositories()
    {
        return new List<Type>
               {
                   typeof(ISQLiteRoutesRepository), typeof(ISQLiteRoutePointRepository),
                   typeof(ISQLiteAlarmThresholdRepository), typeof(ISQLiteRouteTemplatesRepository),
                   typeof(ISQLiteMeasurementRepository),
                   typeof(ISQLiteSensorSettingsRepository), typeof(ISQLiteHierarchyRepository),
                   typeof(ISQLiteMetadataRepository),
                   typeof(ISQLiteFileInfoRepository), typeof(ISQLiteObjectRepository),
                   typeof(ISQLiteUserSettingsRepository),
                   typeof(ISQLiteHierarchyAccessRepository), typeof(ISQLiteCustomNodeIdRepository), typeof(ISQLiteAdHocRouteHierarchyRepository),
                   typeof(ISQLiteFilterRepository), typeof(ISQLiteRouteTemplatePointRepository),
               };
    }
}
