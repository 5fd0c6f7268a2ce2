/*
 * Keeps metadata records (note, type, audio length, MIME type, timestamps and a sync flag) for
 * route points in a SQLite table, reached through the Connection supplied by
 * SQLiteDbRepositoryBase. Init creates or updates the table, so it has to run before any query
 * below touches it. Most reads filter on route id, point id and the Synced flag, so callers can
 * count, list or remove records per point or per route.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteMetadataRepository(
    ISQLiteDatabaseSourceProvider databaseSourceProvider,
    IObjectFileRepository objectFileRepository,
    ISessionUserService sessionUserService)
    : SQLiteDbRepositoryBase<SQLiteMetadata>(databaseSourceProvider, objectFileRepository, sessionUserService),
        ISQLiteMetadataRepository
{
    public override async Task Init()
    {
        await Connection.CreateTableAsync<SQLiteMetadata>().ConfigureAwait(false);
    }

    /// <summary>
    /// Only builds a table-typed copy of the given metadata; nothing is written to the database
    /// until it is passed to AddOrUpdate or Update.
    /// </summary>
    public IMetaData CreateMeasurement(IMetaData metaData)
    {
        return new SQLiteMetadata()
        {
            Note = metaData.Note,
            Type = metaData.Type,
            Id = metaData.Id,
            PointId = metaData.PointId,
            RouteId = metaData.RouteId,
            AudioLength = metaData.AudioLength,
            Synced = metaData.Synced,
            SyncedTimestamp = metaData.SyncedTimestamp,
            TimeStamp = metaData.TimeStamp,
            MIMEType = metaData.MIMEType
        };
    }


    public async Task<List<IMetaData>> GetAllByPointId(MetaDataType type, string pointId, string routeId)
    {
        // Both sides of the type test are cast to int, so the stored enum number is compared. Rows
        // come back newest first by TimeStamp. Wrapping them in a new List<IMetaData> is needed
        // because a List<SQLiteMetadata> cannot be returned as a List<IMetaData>.
        return new List<IMetaData>(await Connection.Table<SQLiteMetadata>()
            .Where(x => x.PointId == pointId && x.RouteId == routeId && (int)x.Type == (int)type)
            .OrderByDescending(y => y.TimeStamp).ToListAsync().ConfigureAwait(false));
    }

    public async Task<Dictionary<MetaDataType, int>> GetCounts(string pointId, string routeId)
    {
        // Only id and type are selected, so every other property on the mapped rows keeps its
        // default value.
        const string sql = """

                               SELECT m.id, m.type
                               FROM metadata m
                               WHERE m.routeId = ?
                                 AND m.pointId = ?
                           """;

        // Arguments are bound in placeholder order, which is why routeId comes before pointId
        // here.
        var measurements = await Connection.QueryAsync<SQLiteMetadata>(sql, routeId, pointId).ConfigureAwait(false);

        // Every enum value is seeded with 0, so callers get a key for each type even when nothing
        // is stored. For example, rows of types A, A and B give A=2, B=1 and 0 for all other
        // types.
        var counts = new Dictionary<MetaDataType, int>();
        foreach (MetaDataType type in Enum.GetValues(typeof(MetaDataType)))
        {
            counts[type] = 0;
        }

        foreach (var m in measurements)
        {
            // The indexer reads before adding, so each stored type must be one of the enum's
            // defined values.
            counts[m.Type] += 1;
        }

        return counts;
    }

    public async Task<List<IMetaData>> GetAllUnsynced()
    {
        return new List<IMetaData>(await Connection.Table<SQLiteMetadata>().Where(x => !x.Synced).ToListAsync()
            .ConfigureAwait(false));
    }

    public async Task<int> GetUnsyncedCountByRouteId(string routeId)
    {
        // The count is done by SQLite, so no rows are loaded.
        return await Connection.Table<SQLiteMetadata>().Where(x => !x.Synced && x.RouteId == routeId).CountAsync()
            .ConfigureAwait(false);
    }

    public async Task<List<IMetaData>> GetUnsyncedByRouteId(string routeId)
    {
        return new List<IMetaData>(await Connection.Table<SQLiteMetadata>()
            .Where(x => !x.Synced && x.RouteId == routeId)
            .ToListAsync()
            .ConfigureAwait(false));
    }

    public async Task<List<IMetaData>> GetAllSynced()
    {
        return new List<IMetaData>(await Connection.Table<SQLiteMetadata>().Where(x => x.Synced)
            .ToListAsync().ConfigureAwait(false));
    }

    public async Task<bool> ExistsUnsynced(List<string> ignoreRouteIds)
    {
        // Take(1) stops the query at the first match, because only the presence of a row matters
        // here.
        return (await Connection.Table<SQLiteMetadata>().Where(x => !x.Synced && !ignoreRouteIds.Contains(x.RouteId))
            .Take(1)
            .ToListAsync()
            .ConfigureAwait(false)).Any();
    }

    public async Task<int> DeleteRouteSyncedMetaData(string routeId)
    {
        // The rows are read first so their number can be returned after the delete.
        var metadataList = await Connection.Table<SQLiteMetadata>()
            .Where(x => x.Synced && x.RouteId == routeId)
            .ToListAsync().ConfigureAwait(false);

        // All deletes run in one transaction, so the route's synced rows are either all removed or
        // none are. The returned count is the number read before the transaction started.
        await Connection.RunInTransactionAsync(connection =>
        {
            foreach (var m in metadataList)
            {
                connection.Delete(m);
            }
        }).ConfigureAwait(false);

        return metadataList.Count;
    }

    public async Task Clear()
    {
        await Connection.DeleteAllAsync<SQLiteMetadata>().ConfigureAwait(false);
    }

    public async Task<bool> Update(IMetaData metadata)
    {
        // The row is updated by key, so this returns false when no matching row exists yet.
        return await Connection.UpdateAsync(metadata.FromInterface()).ConfigureAwait(false) > 0;
    }

    public async Task<bool> DeleteById(string id)
    {
        // Returns false when no row has this id.
        return await Connection.ExecuteAsync("DELETE FROM metadata WHERE id = ?", id).ConfigureAwait(false) > 0;
    }

    public async Task<IMetaData> GetById(string id)
    {
        // Returns null when no row has this id.
        return await Connection.Table<SQLiteMetadata>().Where(x => x.Id == id).FirstOrDefaultAsync()
            .ConfigureAwait(false);
    }

    public async Task<bool> AddOrUpdate(IMetaData metadata)
    {
        // Inserts the row, or overwrites the existing one with the same key.
        return await Connection.InsertOrReplaceAsync(metadata.FromInterface()).ConfigureAwait(false) > 0;
    }

    public async Task<List<string>> GetPointIdsWithMetadata(string routeId)
    {
        return await Connection
            .QueryScalarsAsync<string>("select distinct pointId from metadata where routeId = ?", routeId)
            .ConfigureAwait(false);
    }

    public async Task DeleteByRouteId(string routeId)
    {
        // Removes every row of the route whatever its sync state, unlike
        // DeleteRouteSyncedMetaData.
        await Connection.Table<SQLiteMetadata>()
            .DeleteAsync(row => row.RouteId == routeId)
            .ConfigureAwait(false);
    }

    public async Task<bool> HasMetadata(string routeId)
    {
        // exists() yields a single 0 or 1, read as a bool. FirstOrDefault turns an empty result
        // into false.
        return (await Connection
                .QueryScalarsAsync<bool>("select exists(select 1 from metadata where routeId = ?)", routeId)
                .ConfigureAwait(false))
            .FirstOrDefault();
    }
}
