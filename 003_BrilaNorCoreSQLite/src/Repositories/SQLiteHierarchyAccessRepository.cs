/*
 * Stores hierarchy access nodes in the hierarchy_access table and walks them by parent_node_id.
 * GetUserAccessibleCompanies returns the rows whose node_type is company, sorted by Name, and
 * GetFirst takes the first of these. GetPlants and GetSitesAndPlants go two levels below a given
 * node: they query its children, then run one query per child for that child's children.
 * InsertOrReplace builds each row by running a caller-supplied setter on a new object and writes
 * all of them in one transaction. It can clear the table first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteHierarchyAccessRepository : SQLiteDbRepositoryBase<SQLiteHierarchyAccess>, ISQLiteHierarchyAccessRepository
{
  public SQLiteHierarchyAccessRepository(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService)
    : base(databaseSourceProvider, objectFileRepository, sessionUserService)
  {
  }

  public override async Task Init()
  {
    await Connection.CreateTableAsync<SQLiteHierarchyAccess>()
                    .ConfigureAwait(false);
  }

  public async Task<IHierarchyAccess> Get(string nodeId)
  {
    // Looks up by primary key and returns null when no row has that key.
    return await Connection.FindAsync<SQLiteHierarchyAccess>(nodeId)
                           .ConfigureAwait(false);
  }

  public async Task<IHierarchyAccess> GetFirst()
  {
    CoreIocContainer.Resolve<IAuthService>();
    // Gives the company first by Name, or null when no company rows exist.
    return (await GetUserAccessibleCompanies().ConfigureAwait(false)).FirstOrDefault();
  }

  public async Task InsertOrReplace(IEnumerable<Action<IHierarchyAccess>> nodes, bool deleteAll = false)
  {
    await Connection.RunInTransactionAsync(transaction =>
    {
      if (deleteAll)
      {
        // The clear and the inserts share one transaction, so an exception in a setter also undoes
        // the clear.
        transaction.DeleteAll<SQLiteHierarchyAccess>();
      }
      foreach (var node in nodes)
      {
        var sqLiteHierarchyNode = new SQLiteHierarchyAccess();
        // The caller fills the new row through the action; two rows with the same key leave only
        // the later one.
        node.Invoke(sqLiteHierarchyNode);
        transaction.InsertOrReplace(sqLiteHierarchyNode);
      }
    }).ConfigureAwait(false);
  }

  public async Task<List<IHierarchyAccess>> GetPlants(string companyId)
  {
    var plants = new List<IHierarchyAccess>();
    var sql = """
              SELECT node.*
              FROM hierarchy_access node
              WHERE node.parent_node_id = ?
            """;
    // First level: the direct children of companyId.
    var sites = await Connection.QueryAsync<SQLiteHierarchyAccess>(sql, companyId).ConfigureAwait(false);
    foreach (var site in sites)
    {
      var sql1 = """
                 SELECT node.*
                 FROM hierarchy_access node
                 WHERE node.parent_node_id = ?

                 """;
      // Runs one query per site; a company with 3 sites of 2 plants each issues 4 queries and
      // returns the 6 plants, with no sites.
      var plantsSql = await Connection.QueryAsync<SQLiteHierarchyAccess>(sql1, site.NodeId).ConfigureAwait(false);
      plants.AddRange(plantsSql);
    }
    return plants;
  }

  public async Task<List<IHierarchyAccess>> GetSitesAndPlants(string parentId)
  {
    var sitesAndPlants = new List<IHierarchyAccess>();
    var sql = """
              SELECT node.*
              FROM hierarchy_access node
              WHERE node.parent_node_id = ?
            """;
    var sites = await Connection.QueryAsync<SQLiteHierarchyAccess>(sql, parentId).ConfigureAwait(false);
    // The first level is kept in the result; 3 sites of 2 plants each give 9 entries, the sites
    // first and then each site's children in turn.
    sitesAndPlants.AddRange(sites);
    foreach (var site in sites)
    {
      var sql1 = """
                 SELECT node.*
                 FROM hierarchy_access node
                 WHERE node.parent_node_id = ?

                 """;
      var plantsSql = await Connection.QueryAsync<SQLiteHierarchyAccess>(sql1, site.NodeId).ConfigureAwait(false);
      sitesAndPlants.AddRange(plantsSql);
    }
    return sitesAndPlants;
  }
  
  public async Task<IEnumerable<IHierarchyAccess>> GetUserAccessibleCompanies()
  {
    var companies = new HashSet<IHierarchyAccess>();
    var nodesSql = """
                   SELECT node.*
                   FROM hierarchy_access node
                   WHERE node.node_type = 'company'
                 """;

    var companiesLocal = await Connection.QueryAsync<SQLiteHierarchyAccess>(nodesSql).ConfigureAwait(false);
    foreach (var c in companiesLocal)
    {
      companies.Add(c);
    }
    // The result is sorted by Name.
    return companies.Distinct().OrderBy(c => c.Name);
  }
}
