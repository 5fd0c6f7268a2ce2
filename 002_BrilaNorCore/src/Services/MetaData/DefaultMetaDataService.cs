/*
 * Stores metadata records in one SQLite repository and their binary payloads in a separate object
 * repository, both keyed by the metadata Id. Saving writes the record first and then the blob, and
 * calls DeleteMetaData when the blob write fails. Deleting removes the blob first and removes the
 * record only if that succeeded. Most read methods pass straight through to the metadata
 * repository, but a null or empty point or route id short-circuits to an empty list.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using Foundation;

namespace BrilaNor.Core.Services.MetaData;

public class DefaultMetaDataService : IMetaDataService
{
    private readonly ILogger logger;
    private readonly ISQLiteMetadataRepository metadataRepository;
    private readonly ISQLiteObjectRepository objectRepository;

    public DefaultMetaDataService(ISQLiteMetadataRepository metadataRepository, ILogger logger,
        ISQLiteObjectRepository objectRepository)
    {
        this.metadataRepository = metadataRepository;
        this.logger = logger;
        this.objectRepository = objectRepository;
    }

    /// <summary>
    /// When the blob delete reports failure, the metadata record is left untouched and false is
    /// returned; exceptions are logged and rethrown rather than turned into false.
    /// </summary>
    public async Task<bool> DeleteMetaData(string metaId)
    {
        try
        {
            bool success = await DeleteBlob(metaId);
            if (success)
            {
                success = await metadataRepository.DeleteById(metaId);
            }

            return success;
        }
        catch (Exception e)
        {
            logger.Error(e, "Failed to delete measurement from repository");
            throw;
        }
    }

    public async Task<List<IMetaData>> GetAllByPointId(MetaDataType type, string pointId, string routeId)
    {
        // A null or empty id on either side yields a new empty list without a repository call, so
        // CountAssetMedia adds zero for such points.
        if (string.IsNullOrEmpty(pointId) || string.IsNullOrEmpty(routeId))
        {
            return new List<IMetaData>();
        }
        return await metadataRepository.GetAllByPointId(type, pointId, routeId);
    }

    public async Task<IMetaData> GetById(string id)
    {
        IMetaData metaData = await metadataRepository.GetById(id);
        return metaData;
    }

    public async Task<bool> SaveMetaData(IMetaData metaData, byte[] blob)
    {
        if (!await SaveMetaData(metaData))
        {
            return false;
        }

        // The blob is stored under the same Id as the metadata, and GetBlob and DeleteBlob use
        // that Id to find it.
        if (!await SaveBlob(metaData.Id, blob))
        {
            await DeleteMetaData(metaData.Id);
            return false;
        }

        return true;
    }

    private async Task<bool> SaveBlob(string metadataId, byte[] blob)
    {
        // Filename gets a fresh random GUID string on every save; lookups go by Id, not Filename.
        var image = new BinaryFileObjectEntity
        {
            Data = blob,
            Id = metadataId,
            Filename = Guid.NewGuid().ToString()
        };
        return await objectRepository.Add(image, false);
    }

    private async Task<bool> DeleteBlob(string metaDataId)
    {
        return await objectRepository.DeleteById(metaDataId);
    }

    public async Task<byte[]> GetBlob(IMetaData metaData)
    {
        ObjectEntityBase objectEntity = await objectRepository.GetById(metaData.Id);

        // The null-conditional yields null when the lookup returns null or returns an entity that
        // is not a BinaryFileObjectEntity.
        return (objectEntity as BinaryFileObjectEntity)?.Data;
    }

    public async Task<bool> SaveMetaData(IMetaData metaData)
    {
        // The repository builds its own measurement object from the argument, and that object, not
        // the argument, is what gets added or updated.
        IMetaData newMeasurement = metadataRepository.CreateMeasurement(metaData);
        return await metadataRepository.AddOrUpdate(newMeasurement);
    }

    public Task<List<IMetaData>> GetAllSynced()
    {
        return metadataRepository.GetAllSynced();
    }

    public async Task<int> DeleteRouteSyncedMetaData(string routeId)
    {
        return await metadataRepository.DeleteRouteSyncedMetaData(routeId);
    }

    public async Task<int> CountAssetMedia(MetaDataType type, List<string> pointIds, string routeId)
    {
        int count = 0;
        // Runs one query per point id, one after another; for example, three points holding 2, 0
        // and 5 items return 7. A null list throws when the loop starts.
        foreach (string pointId in pointIds)
        {
            List<IMetaData> result = await GetAllByPointId(type, pointId, routeId);
            if (result != null)
            {
                count += result.Count;
            }
        }

        return count;
    }

    public async Task<Dictionary<MetaDataType, int>> GetCounts(string pointId, string routeId)
    {
        return await metadataRepository.GetCounts(pointId, routeId);
    }
}
