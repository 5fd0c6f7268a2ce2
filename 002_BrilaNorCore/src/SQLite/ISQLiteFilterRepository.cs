/*
 * Stores filter items per company; DeleteAndInsert is scoped to one company id, while
 * InsertOrReplace takes no company id.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.SQLite;

public interface ISQLiteFilterRepository
{
	Task<int> Count(string companyId);
	Task<IEnumerable<FilterItem>> Get(string companyId);
	Task InsertOrReplace(IEnumerable<FilterItem> items);
	Task DeleteAndInsert(string companyId, IEnumerable<FilterItem> items);
}
