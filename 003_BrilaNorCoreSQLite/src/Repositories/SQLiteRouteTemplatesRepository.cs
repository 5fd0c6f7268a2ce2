/*
 * Stores route templates with a name, id, ETag and a rewalkable flag, and answers which rewalkable
 * templates exist overall or for one hierarchy node id. The filtered lookups join hierarchy_nodes
 * to route_templates on the template id, so a template counts for a node id only when a
 * hierarchy_nodes row with that Id points at it. DeleteBlob removes one template row, and
 * InvalidateAllETags overwrites every stored ETag at once.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace BrilaNor.Core.SQLite.Repositories
{
    public class SQLiteRouteTemplatesRepository : SQLiteDbRepositoryBase<SQLiteRouteTemplate>, ISQLiteRouteTemplatesRepository, IBlobRepository
    {
        public SQLiteRouteTemplatesRepository(
            ISQLiteDatabaseSourceProvider provider,
            IObjectFileRepository objectFileRepository,
            ISessionUserService sessionUserService)
            : base(provider, objectFileRepository, sessionUserService)
        {
        }

        public override async Task Init()
        {
            await Connection.CreateTableAsync<SQLiteRouteTemplate>().ConfigureAwait(false);
        }

        private SQLiteAsyncConnection Connection => base.Connection;

        public async Task<IRouteTemplate> GetById(string templateId)
        {
            // Returns null when no row has the given id.
            return await Connection.Table<SQLiteRouteTemplate>()
                .FirstOrDefaultAsync(t => t.Id == templateId)
                .ConfigureAwait(false);
        }

        public async Task AddTemplate(IRouteTemplate template, bool rewalkable)
        {
            // The rewalkable flag comes from the argument, not from the template; fields not set
            // here keep the row type's defaults, and InsertOrReplace overwrites a conflicting
            // existing row instead of failing.
            var newTemplate = new SQLiteRouteTemplate
            {
                Name = template.Name,
                Id = template.Id,
                ETag = template.ETag,
                Rewalkable = rewalkable
            };

            await Connection.InsertOrReplaceAsync(newTemplate).ConfigureAwait(false);
        }

        public async Task<IEnumerable<IRouteTemplate>> GetRewalkableRouteTemplates()
        {
            return await Connection.Table<SQLiteRouteTemplate>()
                .Where(t => t.Rewalkable)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        public async Task<bool> HasRewalkableRouteTemplatesFiltered(string companyId)
        {
            // A null or empty id answers false here, while GetRewalkableRouteTemplatesFiltered
            // answers the same input with every rewalkable template.
            if (string.IsNullOrEmpty(companyId))
            {
                return false;
            }

            var query = @"
                SELECT COUNT(DISTINCT hierarchy_nodes.RouteTemplateId) FROM
                hierarchy_nodes
                INNER JOIN route_templates ON
                route_templates.Id = hierarchy_nodes.RouteTemplateId
                WHERE
                route_templates.Rewalkable=1 AND
                hierarchy_nodes.Id = ?
                ORDER BY
                route_templates.Name
            ";

            var result = await Connection.QueryScalarsAsync<int>(query, companyId).ConfigureAwait(false);
            // The query yields one count row; FirstOrDefault turns an empty result into 0, so the
            // answer is true only when at least one distinct template matched.
            return result.FirstOrDefault() > 0;
        }

        public async Task<IEnumerable<IRouteTemplate>> GetRewalkableRouteTemplatesFiltered(string companyId)
        {
            if (string.IsNullOrEmpty(companyId))
            {
                return await GetRewalkableRouteTemplates().ConfigureAwait(false);
            }

            var query = @"
                SELECT DISTINCT hierarchy_nodes.RouteTemplateId FROM
                hierarchy_nodes
                INNER JOIN route_templates ON
                route_templates.Id = hierarchy_nodes.RouteTemplateId
                WHERE
                route_templates.Rewalkable=1 AND
                hierarchy_nodes.Id = ?
                ORDER BY
                route_templates.Name
            ";

            // Only ids are selected here; the full rows are loaded by the next query, whose result
            // order is not set by this ORDER BY.
            var templateIds = await Connection.QueryScalarsAsync<string>(query, companyId).ConfigureAwait(false);

            return await Connection.Table<SQLiteRouteTemplate>()
                .Where(x => templateIds.Contains(x.Id))
                .ToListAsync()
                .ConfigureAwait(false);
        }

        public async Task<bool> Exists(string templateId)
        {
            // SQLite's EXISTS yields 0 or 1, read as false or true; an empty result also gives
            // false.
            return (await Connection.QueryScalarsAsync<bool>("SELECT EXISTS(SELECT 1 FROM route_templates WHERE id = ?)", templateId).ConfigureAwait(false)).FirstOrDefault<bool>();
        }

        public async Task DeleteBlob(string routeTemplateId)
        {
            await Connection.ExecuteAsync("DELETE FROM route_templates WHERE id = ?", routeTemplateId).ConfigureAwait(false);
        }

        public Task<int> InvalidateAllETags()
        {
            // Sets the ETag of every row to the literal 'unused' and returns the number of rows
            // changed.
            return Connection.ExecuteAsync($"UPDATE route_templates SET ETag = 'unused'");
        }
    }
}
