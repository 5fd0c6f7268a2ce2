/*
 * Maps node ids to custom node ids in the custom_node_ids table, stamping each record with a
 * millisecond timestamp and an origin. ReplaceIfNewer is the write path: it stores a mapping only
 * when no newer record exists for that node, and it leaves a single record per node.
 * HasLocalChanges and GetLocalChanges report records whose origin is Local, FindNodeIds looks up
 * in the reverse direction, and Delete drops every record of a node.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteCustomNodeIdRepository(
    ISQLiteDatabaseSourceProvider databaseSourceProvider,
    IObjectFileRepository objectFileRepository,
    ISessionUserService sessionUserService
) : SQLiteDbRepositoryBase<CustomNodeIdRecord>(databaseSourceProvider, objectFileRepository, sessionUserService),
    ISQLiteCustomNodeIdRepository
{
    public override async Task Init()
    {
        await Connection.CreateTableAsync<CustomNodeIdRecord>().ConfigureAwait(false);
    }

    /// <summary>
    /// Checks only the newest record of the node and is true only when both its node id and its
    /// custom id are non-null.
    /// </summary>
    public async Task<bool> IsLinked(string nodeId)
    {
        var customNodeId = await Connection.Table<CustomNodeIdRecord>()
            .Where(row => row.NodeId == nodeId).OrderByDescending(row => row.TimestampMs).FirstOrDefaultAsync()
            .ConfigureAwait(false);
        return customNodeId != null && customNodeId.NodeId != null && customNodeId.CustomNodeId != null;
    }

    /// <summary>
    /// In one transaction, looks for any record of the node with a strictly later timestamp; if one
    /// exists, nothing changes and null is returned. Otherwise all records of the node are replaced
    /// by the new one. For example, with a stored timestamp of 2000, a call with 1500 returns null,
    /// while a call with 2000 replaces the record, since equal is not newer.
    /// </summary>
    public async Task<CustomNodeIdRecord?> ReplaceIfNewer(string nodeId,
        string customNodeId,
        long timestampMs,
        CustomIdOrigin origin)
    {
        // Stays null when a newer record blocks the write, which is how callers tell the two
        // outcomes apart.
        CustomNodeIdRecord? newRecord = null;
        await Connection.RunInTransactionAsync(db =>
        {
            var hasNewer = db.ExecuteScalar<bool>("""
                            SELECT EXISTS(
                                SELECT timestamp FROM custom_node_ids
                                WHERE node_id = ?
                                AND timestamp > ?
                                ORDER BY timestamp DESC
                            )
                            """, nodeId, timestampMs);
            if (hasNewer)
            {
                return;
            }

            // Remove any previous upload info if we are getting more recent data
            db.Table<CustomNodeIdRecord>().Delete(r => r.NodeId == nodeId);
            newRecord = new CustomNodeIdRecord()
            {
                NodeId = nodeId,
                CustomNodeId = customNodeId,
                TimestampMs = timestampMs,
                OriginString = origin.ToString(),
            };
            db.Insert(newRecord);
        }).ConfigureAwait(false);
        return newRecord;
    }

    /// <summary>
    /// Origin is compared as the enum name, matching the origin.ToString() that ReplaceIfNewer
    /// stores.
    /// </summary>
    public Task<bool> HasLocalChanges()
    {
        return Connection.ExecuteScalarAsync<bool>("""
                SELECT EXISTS(
                    SELECT 1 FROM custom_node_ids
                    WHERE origin = ?
                )
            """, CustomIdOrigin.Local.ToString());
    }
    
    /// <summary>
    /// Columns are listed by their table names so QueryAsync can map each row onto
    /// CustomNodeIdRecord, and the Local filter is applied before grouping by node_id.
    /// </summary>
    public Task<List<CustomNodeIdRecord>> GetLocalChanges()
    {
        // Select the first row in each group
        return Connection.QueryAsync<CustomNodeIdRecord>("""
                SELECT
                    node_id,
                    custom_node_id,
                    timestamp,
                    origin
                FROM
                    (
                        SELECT
                            node_id,
                            custom_node_id,
                            timestamp,
                            origin
                        FROM
                            custom_node_ids
                        WHERE
                            origin = ?
                        ORDER BY
                            timestamp DESC
                    )
                GROUP BY
                    node_id
            """, CustomIdOrigin.Local.ToString());
    }

    /// <summary>
    /// Several nodes can share one custom id, hence a list with duplicates removed.
    /// </summary>
    public async Task<List<string>> FindNodeIds(string customNodeId)
    {
        return await Connection.QueryScalarsAsync<string>("""
                SELECT DISTINCT
                    node_id
                FROM
                    custom_node_ids
                WHERE
                    custom_node_id = ?
             """, customNodeId).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes every record of the node, whatever its origin or timestamp.
    /// </summary>
    public Task Delete(string nodeId)
    {
        return Connection.Table<CustomNodeIdRecord>().DeleteAsync(r => r.NodeId == nodeId);
    }

}
