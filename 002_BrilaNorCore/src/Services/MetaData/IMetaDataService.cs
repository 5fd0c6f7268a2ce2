/*
 * Declares async operations on IMetaData records keyed by string ids: saving with or without a
 * byte blob, deleting, reading blobs, and fetching by id, by point and route, or by synced state.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services.MetaData
{
    public interface IMetaDataService
    {
        Task<bool> SaveMetaData(IMetaData metaData);
        Task<bool> SaveMetaData(IMetaData metaData, byte[] blob);
        Task<bool> DeleteMetaData(string metaId);
        Task<IMetaData> GetById(string metaId);
        Task<byte[]> GetBlob(IMetaData metadata);
        Task<List<IMetaData>> GetAllByPointId(MetaDataType type, string pointId, string routeId);
        Task<List<IMetaData>> GetAllSynced();
        Task<int> DeleteRouteSyncedMetaData(string routeId);
        Task<int> CountAssetMedia(MetaDataType type, List<string> pointIds, string routeId);
        /// <summary>
        /// Returns one count per MetaDataType for a single point and route.
        /// </summary>
        Task<Dictionary<MetaDataType, int>> GetCounts(string pointId, string routeId);
    }
}
