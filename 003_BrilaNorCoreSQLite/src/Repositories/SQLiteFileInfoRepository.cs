/*
 * Stores file records in a SQLite table through the base class's Connection, keeping each record's
 * metadata in a JSON text column. The write methods Add and AddOrUpdate serialize MetaData into
 * JsonMetadata before saving. The read methods GetById, GetByNodeId, GetAllAssets and
 * GetByBrilaNorLocalId rebuild MetaData from that JSON through MapJsonToMeasurementLocations. Init
 * creates the table that the other methods query. DeleteById, ClearAll and UpdateFileId use raw
 * SQL against file_info instead of the mapped table API.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteFileInfoRepository : SQLiteDbRepositoryBase<SQLiteFileInfo>, ISQLiteFileInfoRepository
{
  public SQLiteFileInfoRepository(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService)
    : base(databaseSourceProvider, objectFileRepository, sessionUserService)
  {
  }

  public override async Task Init()
  {
    await Connection.CreateTableAsync<SQLiteFileInfo>()
                    .ConfigureAwait(false);
  }

  /// <summary>
  /// Returns an unsaved record whose MetaData is already an empty FileMetaData, so callers can fill
  /// it without a null check; nothing is stored until Add or AddOrUpdate.
  /// </summary>
  public IFileInfo CreateFileInfo()
  {
    return new SQLiteFileInfo
    {
      MetaData = new FileMetaData()
    };
  }

  /// <summary>
  /// Loads the first row with that Id and reports true only if one was found.
  /// </summary>
  public async Task<bool> Exists(string assetId)
  {
    return await Connection.Table<SQLiteFileInfo>()
                           .Where(x => x.Id == assetId)
                           .FirstOrDefaultAsync()
                           .ConfigureAwait(false) != null;
  }

  public async Task<IEnumerable<IFileInfo>> GetByNodeId(string nodeId)
  {
    var m = await Connection.Table<SQLiteFileInfo>()
                            .Where(x => x.NodeId == nodeId)
                            .ToListAsync()
                            .ConfigureAwait(false);
    if (m != null)
    {
      foreach (var t in m)
      {
        // Loaded rows carry only the JSON text, so each row's MetaData is rebuilt here before it
        // is returned.
        MapJsonToMeasurementLocations(t);
      }
    }
    return new List<IFileInfo>(m);
  }

  public async Task<IEnumerable<IFileInfo>> GetAllAssets()
  {
    var fileAssets = await Connection.Table<SQLiteFileInfo>()
                                     .ToListAsync()
                                     .ConfigureAwait(false);

    if (fileAssets != null)
    {
      foreach (var fileAsset in fileAssets)
      {
        MapJsonToMeasurementLocations(fileAsset);
      }
    }

    return new List<IFileInfo>(fileAssets);
  }

  public async Task<bool> DeleteById(string id)
  {
    // ExecuteAsync returns the number of rows removed, so an id with no row gives 0 and the method
    // returns false.
    var deletedAssets = await Connection.ExecuteAsync("DELETE FROM file_info WHERE id = ?", id)
                                        .ConfigureAwait(false);
    return deletedAssets > 0;
  }

  public async Task<IFileInfo> GetById(string id)
  {
    var m = await Connection.Table<SQLiteFileInfo>()
                            .Where(x => x.Id == id)
                            .FirstOrDefaultAsync()
                            .ConfigureAwait(false);
    // m is null when no row matches; the mapper returns early for null, so the caller receives
    // null.
    MapJsonToMeasurementLocations(m);
    return m;
  }

  public async Task<bool> Add(IFileInfo fileInfo)
  {
    var String = fileInfo.FromInterface();
    if (String.MetaData != null)
    {
      // MetaData has no column of its own and is kept only as JSON; when MetaData is null,
      // JsonMetadata keeps whatever value the converted record already had.
      String.JsonMetadata = Json.Serialize(String.MetaData.FromInterface());
    }
    var fileInfoAdded = await Connection.InsertAsync(String)
                                          .ConfigureAwait(false);
    return fileInfoAdded > 0;
  }

  public async Task<bool> AddOrUpdate(IFileInfo fileInfo)
  {
    var String = fileInfo.FromInterface();
    if (String.MetaData != null)
    {
      String.JsonMetadata = Json.Serialize(String.MetaData.FromInterface());
    }
    // A row with the same primary key is replaced, so saving the same record twice leaves one row.
    var fileInfoAdded = await Connection.InsertOrReplaceAsync(String)
                                        .ConfigureAwait(false);
    return fileInfoAdded > 0;
  }

  public async Task ClearAll()
  {
    // Removes every row but keeps the table, so no Init is needed before reuse.
    var deleteSql = "DELETE FROM file_info";
    await Connection.ExecuteAsync(deleteSql).ConfigureAwait(false);
  }

  /// <summary>
  /// Rebuilds MetaData in place from JsonMetadata; a null record or null JSON leaves the object
  /// untouched.
  /// </summary>
  private void MapJsonToMeasurementLocations(SQLiteFileInfo info)
  {
    if (info == null)
    {
      return;
    }
    if (info.JsonMetadata == null)
    {
      return;
    }
    info.MetaData = Json.Deserialize<FileMetaData>(info.JsonMetadata);
  }

  public async Task UpdateFileId(string oldFileId, string newFileId)
  {
    // Changes the key itself; if oldFileId has no row nothing changes and the caller is not told.
    await Connection
          .ExecuteAsync("UPDATE file_info SET id = ? WHERE id = ?", newFileId, oldFileId)
          .ConfigureAwait(false);
  }

  /// <summary>
  /// The argument is matched against BrilaNorLocalId. If several rows match, only the first is
  /// returned.
  /// </summary>
  public async Task<IFileInfo> GetByBrilaNorLocalId(string nodeId)
  {
    var m = await Connection.Table<SQLiteFileInfo>()
                            .FirstOrDefaultAsync(x => x.BrilaNorLocalId == nodeId)
                            .ConfigureAwait(false);
    MapJsonToMeasurementLocations(m);
    return m;
  }
}
