/*
 * Contract for file metadata records: a factory method creates a record, and callers look records
 * up by id, node or local id, add, update, delete, clear them all, or swap a file id.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.SQLite;

public interface ISQLiteFileInfoRepository
{
	IFileInfo CreateFileInfo();
	Task<bool> Exists(string assetId);
	Task<IEnumerable<IFileInfo>> GetByNodeId(string nodeId);
	Task<IFileInfo> GetByBrilaNorLocalId(string nodeId);
	Task<IEnumerable<IFileInfo>> GetAllAssets();
	Task<bool> DeleteById(string id);
	Task<IFileInfo> GetById(string id);
	Task<bool> Add(IFileInfo fileInfo);
	Task<bool> AddOrUpdate(IFileInfo fileInfo);
	Task ClearAll();
	Task UpdateFileId(string oldFileId, string newFileId);
}
