using BrilaNor.Core.Models;

namespace BrilaNor.Core.SQLite
{
    /// <summary>
    /// Storage contract for notes, images and other metadata recorded at route points, keyed by
    /// point and route.
    /// </summary>
    public interface ISQLiteMetadataRepository
    {
        /// <summary>
        /// Synchronous, unlike the other members; the returned instance is the one to keep using
        /// after creation.
        /// </summary>
        IMetaData CreateMeasurement(IMetaData metaData);

        /// <summary>
        /// This Method returns all IMetaData objects with not null RecordingNode,
        /// No matter attached to any measurement or also singles standing.
        /// It's also not checking if attachment of MetaData to the Measurement is valid.
        /// Or Operator wanted to add Metadata to the Measurement before.
        /// </summary>
        Task<List<IMetaData>> GetAllByPointId(MetaDataType type, string pointId, string routeId);

        /// <summary>
        /// Maps each metadata type to how many entries exist for the point within the given route.
        /// </summary>
        Task<Dictionary<MetaDataType, int>> GetCounts(string pointId, string routeId);

        Task<List<IMetaData>> GetAllUnsynced();

        Task<List<IMetaData>> GetUnsyncedByRouteId(string routeId);

        Task<int> GetUnsyncedCountByRouteId(string routeId);

        Task<List<IMetaData>> GetAllSynced();

        /// <summary>
        /// Route ids in the list are left out of the check, so unsynced metadata on those routes
        /// does not make this true.
        /// </summary>
        Task<bool> ExistsUnsynced(List<string> ignoreRouteIds);

        /// <summary>
        /// Removes only entries of the route that are already synced; the returned count is the
        /// number of rows removed.
        /// </summary>
        Task<int> DeleteRouteSyncedMetaData(string routeId);

        Task DeleteByRouteId(string routeId);

        Task Clear();

        Task<bool> Update(IMetaData metadata);

        Task<bool> DeleteById(string id);

        Task<IMetaData> GetById(string id);

        /// <summary>
        /// Inserts when the id is not stored yet, otherwise overwrites the stored entry.
        /// </summary>
        Task<bool> AddOrUpdate(IMetaData metadata);

        Task<List<string>> GetPointIdsWithMetadata(string routeId);

        Task<bool> HasMetadata(string routeId);
    }
}
