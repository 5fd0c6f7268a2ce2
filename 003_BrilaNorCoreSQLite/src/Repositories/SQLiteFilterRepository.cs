/*
 * Keeps per-company filter items in SQLite and converts field by field between the stored
 * SQLiteFilterItem and the FilterItem model. Reads are limited to one CompanyId. Writes run inside
 * one transaction, so a batch is stored in full or not at all. DeleteAndInsert replaces a
 * company's whole set in that transaction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteFilterRepository : SQLiteDbRepositoryBase<SQLiteFilterItem>, ISQLiteFilterRepository
{
  public SQLiteFilterRepository(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService)
    : base(databaseSourceProvider, objectFileRepository, sessionUserService)
  {
  }

  public override async Task Init()
  {
    await Connection.CreateTableAsync<SQLiteFilterItem>()
                    .ConfigureAwait(false);
  }

  public Task<int> Count(string companyId)
  {
    return Connection.Table<SQLiteFilterItem>().Where(i => i.CompanyId == companyId).CountAsync();
  }

  public async Task<IEnumerable<FilterItem>> Get(string companyId)
  {
    // The CompanyId filter runs in the database; the conversion to FilterItem is a lazy Select
    // over the loaded list.
    return (await Connection.Table<SQLiteFilterItem>().Where(i => i.CompanyId == companyId).ToListAsync().ConfigureAwait(false)).Select(ToFilterItem);
  }

  public Task InsertOrReplace(IEnumerable<FilterItem> items)
  {
    return Connection.RunInTransactionAsync(c =>
    {
      foreach (var item in items)
      {
        // Rows with a matching key are overwritten, so resending an item updates it.
        c.InsertOrReplace(ToDbItem(item));
      }
    });
  }

  public Task DeleteAndInsert(string companyId, IEnumerable<FilterItem> items)
  {
    return Connection.RunInTransactionAsync(c =>
    {
      // Deleting first drops the company's items that are missing from the new set; items in the
      // list with another CompanyId are still written.
      c.Table<SQLiteFilterItem>().Delete(i => i.CompanyId == companyId);
      foreach (var item in items)
      {
        c.InsertOrReplace(ToDbItem(item));
      }
    });
  }

  /// <summary>
  /// Copies the same six fields as ToDbItem; a new field must be added to both methods or it is
  /// lost on a round trip.
  /// </summary>
  private static FilterItem ToFilterItem(SQLiteFilterItem dbFilterItem)
  {
    return new FilterItem
    {
      Id = dbFilterItem.Id,
      ParentId = dbFilterItem.ParentId,
      CompanyId = dbFilterItem.CompanyId,
      DisplayName = dbFilterItem.DisplayName,
      Level = dbFilterItem.Level,
      Selected = dbFilterItem.Selected
    };
  }

  private static SQLiteFilterItem ToDbItem(FilterItem filterItem)
  {
    return new SQLiteFilterItem
    {
      Id = filterItem.Id,
      ParentId = filterItem.ParentId,
      CompanyId = filterItem.CompanyId,
      DisplayName = filterItem.DisplayName,
      Level = filterItem.Level,
      Selected = filterItem.Selected
    };
  }
}
