/*
 * Stores and queries an inspection hierarchy in SQLite, where each node row is tagged with the
 * route template it was loaded for, and choice answers live in a separate table keyed by point and
 * template. Write paths (ReplaceRouteHierarchy, ReplaceRouteHierarchyNew, DeleteBlob) wipe a
 * template's nodes and answers inside one transaction before inserting, so a template is never
 * left half replaced. Read paths resolve a route id to its template id, through GetRouteTemplateId
 * or by joining routes on externalTaskId, then walk the tree with recursive CTEs over ParentId.
 * Nodes with a single or multi choice measurement type then get their answers filled in by a
 * second query per node. Init must run before any other call so both tables exist.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;

namespace BrilaNor.Core.SQLite.Repositories;

/// <summary>
/// Repository over hierarchy_nodes and inspection_point_answer; every node query uses the base
/// class connection, and the same node id can occur once per route template.
/// </summary>
public class SQLiteHierarchyRepository : SQLiteDbRepositoryBase<SQLiteHierarchyNodeInternal>, ISQLiteHierarchyRepository, IBlobRepository
{
    /// <summary>
    /// Exposes the base connection publicly so callers of the interface can run their own queries
    /// on the same database.
    /// </summary>
    public SQLiteAsyncConnection Connection => base.Connection;

    public SQLiteHierarchyRepository(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService)
        : base(databaseSourceProvider, objectFileRepository, sessionUserService)
    {
    }

    /// <summary>
    /// Creates each table if it does not exist; callers must await this before reading or writing.
    /// </summary>
    public override async Task Init()
    {
        await Connection.CreateTableAsync<SQLiteHierarchyNodeInternal>().ConfigureAwait(continueOnCapturedContext: false);
        await Connection.CreateTableAsync<SQLiteInspectionPointAnswer>().ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Removes the nodes and answers stored under the literal template key "AdHocRouteTemplateId",
    /// using the same transaction as any other template delete.
    /// </summary>
    public async Task DeleteGhostRouteData()
    {
        await DeleteBlob("AdHocRouteTemplateId").ConfigureAwait(false);
    }

    /// <summary>
    /// Maps a route to the template its nodes are stored under, which is the route's
    /// ExternalTaskID; the route row must exist, since the result is dereferenced directly.
    /// </summary>
    private async Task<string> GetRouteTemplateId(string routeId)
    {
        SQLiteRoute sQLiteRoute = await Connection.FindAsync<SQLiteRoute>(routeId).ConfigureAwait(continueOnCapturedContext: false);
        return sQLiteRoute.ExternalTaskID;
    }

    /// <summary>
    /// Each action fills in one node; its index in the sequence becomes Position, so the order of
    /// actions fixes sibling order, e.g. the third action gives Position 2.
    /// </summary>
    public async Task ReplaceRouteHierarchy(string routeTemplateId, IEnumerable<Action<INode>> actions)
    {
        // Select is lazy, so no action runs until the foreach inside the transaction enumerates
        // it, and each action runs exactly once there.
        IEnumerable<SQLiteHierarchyNodeInternal> nodes = actions.Select((Action<INode> action, int position) =>
        {
            SQLiteHierarchyNodeInternal node = new SQLiteHierarchyNodeInternal
            {
                RouteTemplateId = routeTemplateId,
                Position = position
            };
            action(node);
            return node;
        });
        await Connection.RunInTransactionAsync(delegate (SQLiteConnection t)
        {
            // Old nodes and answers for this template are cleared first so nodes missing from the
            // new set do not survive; a failure anywhere rolls back the whole replacement.
            t.Table<SQLiteHierarchyNodeInternal>().Delete((SQLiteHierarchyNodeInternal node) => node.RouteTemplateId == routeTemplateId);
            t.Table<SQLiteInspectionPointAnswer>().Delete((SQLiteInspectionPointAnswer answer) => answer.RouteTemplateId == routeTemplateId);
            foreach (SQLiteHierarchyNodeInternal item in nodes)
            {
                // InsertOrReplace overwrites a row that already has the same primary key instead
                // of failing on a duplicate.
                t.InsertOrReplace(item);
                SetPointAnswers(item.Id, routeTemplateId, item.Answers, t);
            }
        }).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Starts at the given company node and walks down through plant, system, site,
    /// functional_location and asset children only, so measurement locations and other types are
    /// never entered; only rows typed asset are returned.
    /// </summary>
    public async Task<IEnumerable<string>> AssetIdsByCompanyId(string companyId)
    {
        return await Connection.QueryScalarsAsync<string>(@"
                WITH RECURSIVE children(id, parentId, name, type) AS (
	                SELECT DISTINCT h.Id, h.ParentId, h.Name, h.node_type
	                FROM hierarchy_nodes AS h
	                WHERE h.Id = ?

	                UNION

	                SELECT h.Id, h.ParentId, h.Name, h.node_type
	                FROM hierarchy_nodes AS h
	                JOIN children AS a ON a.id = h.ParentId
	                WHERE h.node_type IN ('plant', 'system', 'site', 'functional_location', 'asset')
                )

                SELECT id
                FROM children
                WHERE type = 'asset'
            ", companyId).ConfigureAwait(false);
    }

    /// <summary>
    /// Same delete-then-insert transaction as ReplaceRouteHierarchy, but the caller supplies
    /// finished nodes, so Position and RouteTemplateId must already be set on them.
    /// </summary>
    public async Task ReplaceRouteHierarchyNew(string routeTemplateId, List<SQLiteHierarchyNodeInternal> nodes)
    {
        await Connection.RunInTransactionAsync(delegate (SQLiteConnection t)
        {
            t.Table<SQLiteHierarchyNodeInternal>().Delete((SQLiteHierarchyNodeInternal node) => node.RouteTemplateId == routeTemplateId);
            t.Table<SQLiteInspectionPointAnswer>().Delete((SQLiteInspectionPointAnswer answer) => answer.RouteTemplateId == routeTemplateId);
            foreach (SQLiteHierarchyNodeInternal item in nodes)
            {
                t.InsertOrReplace(item);
                SetPointAnswers(item.Id, routeTemplateId, item.Answers, t);
            }
        }).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// DISTINCT collapses the copies of one asset that exist under several route templates.
    /// </summary>
    public async Task<IEnumerable<string>> GetAssetNodeIds()
    {
        return await Connection.QueryScalarsAsync<string>("SELECT DISTINCT id FROM hierarchy_nodes WHERE node_type = ?", NodeTypeUtils.ToString(NodeType.Asset)).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// When assetId is null or empty the walk starts at the functional location itself; otherwise
    /// it starts at the asset, and either way only rows of the route's template and that functional
    /// location are kept.
    /// </summary>
    public async Task<IEnumerable<AssetsViewNode>> GetAssetsAndPoints(string routeId, string flocId, string? assetId = null)
    {
        string taskId = await GetRouteTemplateId(routeId);
        // The recursion ignores templates and the filter is applied afterwards; the LEFT JOIN
        // keeps nodes with no measurement for this route, leaving the measurement columns null.
        // Parameters bind in order: start id, routeId, template id, flocId.
        return await Connection.QueryAsync<AssetsViewNode>(@"
                WITH RECURSIVE children AS (
	                SELECT DISTINCT h.*
	                FROM hierarchy_nodes AS h
	                WHERE h.Id = ?

	                UNION

	                SELECT h.*
	                FROM hierarchy_nodes AS h
	                JOIN children AS a ON a.id = h.ParentId
                )

                SELECT
                    n.*,
                    m.type AS MeasurementMeasurementType,
                    m.measurementAlarmStatus,
                    m.complianceStatus AS measurementComplianceStatus
                FROM children n
                LEFT JOIN measurements m ON m.pointId = n.id
                  AND m.routeId = ?
                WHERE n.routeTemplateId = ?
                  AND n.functionalLocationId = ?
            ", string.IsNullOrEmpty(assetId) ? flocId : assetId, routeId, taskId, flocId).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns every descendant id of the given node within the route's template, excluding
    /// measurement_location and asset rows, so the starting asset itself is not in the result.
    /// </summary>
    public async Task<List<string>> GetPointsUnderAsset(string assetId, string routeId)
    {
        string routeTemplateId = await GetRouteTemplateId(routeId).ConfigureAwait(false);
        return await Connection.QueryScalarsAsync<string>(@"
                WITH RECURSIVE children AS (
	                SELECT DISTINCT h.*
	                FROM hierarchy_nodes AS h
	                WHERE h.Id = ?

	                UNION

	                SELECT h.*
	                FROM hierarchy_nodes AS h
	                JOIN children AS a ON a.id = h.ParentId
                )

                SELECT
                    n.id
                FROM children n
                WHERE n.routeTemplateId = ?
                AND n.node_type NOT IN ('measurement_location', 'asset')
            ", assetId, routeTemplateId).ConfigureAwait(false);
    }

    /// <summary>
    /// Joining routes on externalTaskId restricts the lookup to the copy of the node that belongs
    /// to this route's template; the result is null when no such row exists.
    /// </summary>
    public async Task<INode?> GetNodeById(string nodeId, string routeId)
    {
        SQLiteHierarchyNodeInternal node = await Connection.FindWithQueryAsync<SQLiteHierarchyNodeInternal>(@"
                SELECT node.*
                FROM routes route
                JOIN hierarchy_nodes node
                    ON node.routeTemplateId = route.externalTaskId
                WHERE node.id = ?
                    AND route.id = ?
            ", nodeId, routeId).ConfigureAwait(false);
        // Answers are stored apart from the node row, so they are loaded only for single and multi
        // choice nodes; other nodes keep whatever Answers the mapper left.
        if (node is not null && HasAnswers(node.MeasurementType))
        {
            node.Answers = await GetAnswers(node.Id, routeId).ConfigureAwait(false);
        }
        return node;
    }

    /// <summary>
    /// Selects only id, name, label, node_type and parentId, so every other property keeps its
    /// default and Answers are not loaded; use GetNodeById when full data is needed.
    /// </summary>
    public async Task<INode?> GetSlimNodeById(string nodeId, string routeId)
    {
        return await Connection.FindWithQueryAsync<SQLiteHierarchyNodeInternal>(@"
                SELECT node.id, node.name, node.label, node.node_type, node.parentId
                FROM routes route
                JOIN hierarchy_nodes node
                    ON node.routeTemplateId = route.externalTaskId
                WHERE node.id = ?
                    AND route.id = ?
            ", nodeId, routeId).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns only the nodes listed in route_points for this route, ordered by
    /// route_points.position rather than by the node's own Position.
    /// </summary>
    public async Task<IEnumerable<INode>> GetPointsInRoute(string routeId)
    {
        List<SQLiteHierarchyNodeInternal> nodes = await Connection.QueryAsync<SQLiteHierarchyNodeInternal>(@"
                    SELECT node.*
                    FROM routes route
                    JOIN route_points
                        ON route_points.route_id = route.id
                    JOIN hierarchy_nodes node
                        ON node.id = route_points.point_id AND node.routeTemplateId = route.externalTaskId
                    WHERE route.id = ?
                    ORDER BY route_points.position", routeId).ConfigureAwait(false);
        // Runs one answer query per choice node, one after another, filling the nodes in place
        // before they are returned.
        foreach (SQLiteHierarchyNodeInternal node in nodes)
        {
            if (HasAnswers(node.MeasurementType))
            {
                node.Answers = await GetAnswers(node.Id, routeId).ConfigureAwait(false);
            }
        }
        return nodes;
    }

    /// <summary>
    /// Returns every node under the same parent as the point within the route's template, the point
    /// itself included. A point whose parentId is NULL matches nothing, because NULL never equals
    /// NULL in SQL. Rows map to SQLiteHierarchyNode and no answers are loaded.
    /// </summary>
    public async Task<IEnumerable<INode>> GetSiblings(string pointId, string routeId)
    {
        return await Connection.QueryAsync<SQLiteHierarchyNode>(@"
                SELECT sibling.*
                FROM routes route
                JOIN route_points rp ON rp.route_id = route.id
                JOIN hierarchy_nodes point ON point.id = rp.point_id AND point.routeTemplateId = route.externalTaskId
                JOIN hierarchy_nodes sibling ON sibling.parentId = point.parentId AND sibling.routeTemplateId = route.externalTaskId
                WHERE point.id = ?
                AND route.id = ?
            ", pointId, routeId).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Returns the functional location and all its descendants for the route's template, keyed by
    /// node id.
    /// </summary>
    public async Task<Dictionary<string, INode>> GetRoutePoints(string routeId, string flocId)
    {
        string routeTemplateId = await GetRouteTemplateId(routeId).ConfigureAwait(continueOnCapturedContext: false);
        List<SQLiteHierarchyNodeInternal> points = await Connection.QueryAsync<SQLiteHierarchyNodeInternal>(@"
                WITH RECURSIVE children AS (
                    SELECT DISTINCT h.*
                    FROM hierarchy_nodes AS h
                    WHERE h.Id = ?

                    UNION

                    SELECT h.*
                    FROM hierarchy_nodes AS h
                    JOIN children AS a ON a.id = h.ParentId
                )

                SELECT
                    n.*
                FROM children n
                JOIN routes r ON r.ExternalTaskId = n.RouteTemplateId
                WHERE r.Id = ?
                AND n.routeTemplateId = ?
                AND n.functionalLocationId = ?
            ", flocId, routeId, routeTemplateId, flocId).ConfigureAwait(continueOnCapturedContext: false);
        await PopulateAnswers(routeId, points).ConfigureAwait(continueOnCapturedContext: false);
        // ToDictionary throws if two returned rows share an Id.
        return points.ToDictionary<SQLiteHierarchyNodeInternal, string, INode>((SQLiteHierarchyNodeInternal p) => p.Id, (SQLiteHierarchyNodeInternal p) => p);
    }

    /// <summary>
    /// Fills Answers in place on each choice node, one query per node in sequence; other nodes are
    /// left untouched.
    /// </summary>
    private async Task PopulateAnswers(string routeId, IEnumerable<INode> nodes)
    {
        foreach (INode item in nodes)
        {
            if (HasAnswers(item.MeasurementType))
            {
                item.Answers = await GetAnswers(item.Id, routeId).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    /// <summary>
    /// Builds a flat, display-ordered list in which each site is followed by its plants.
    /// </summary>
    public async Task<IEnumerable<FilterItem>> GetFilterItems(string companyId)
    {
        var sites = await Connection.QueryAsync<SQLiteHierarchyNodeInternal>(@"
                    SELECT node.*
                    FROM hierarchy_nodes node
                    WHERE node.node_type = ? OR node.node_type=?", "site", "plant")
                    .ConfigureAwait(continueOnCapturedContext: false);
        // The query loads both sites and plants; sites become the top-level entries.
        // DistinctBy is needed because the same node is stored once per route template.
        IOrderedEnumerable<SQLiteHierarchyNodeInternal> distincts = sites.Where((SQLiteHierarchyNodeInternal x) => x.Type == NodeType.Site).DistinctBy((SQLiteHierarchyNodeInternal x) => x.Id)
                    .OrderBy((SQLiteHierarchyNodeInternal x) => x.Name);
        // A null or empty companyId lists every site. Otherwise only sites whose parent is that
        // company are listed.
        List<SQLiteHierarchyNodeInternal> toLookThrough = (string.IsNullOrEmpty(companyId) ? distincts.ToList() : distincts.Where((SQLiteHierarchyNodeInternal x) => x.ParentId == companyId).ToList());
        // Example: site S with plants P2 and P1 gives S at level 0, then P1 and P2 at level 1 with
        // ParentId S. Plants whose parent is not a listed site never appear. The incoming
        // companyId is copied onto each item, even when empty.
        List<FilterItem> items = new List<FilterItem>();
        foreach (SQLiteHierarchyNodeInternal site in toLookThrough)
        {
            items.Add(new FilterItem
            {
                Id = site.Id,
                CompanyId = companyId,
                DisplayName = site.Name,
                Level = 0,
                ParentId = string.Empty
            });
            // Each site's plants follow it directly, sorted by name, with Level 1 and ParentId
            // set to the site.
            foreach (SQLiteHierarchyNodeInternal child in sites.Where((SQLiteHierarchyNodeInternal x) => x.ParentId == site.Id)
                                                          .DistinctBy((SQLiteHierarchyNodeInternal x) => x.Id)
                                                          .OrderBy((SQLiteHierarchyNodeInternal x) => x.Name))
            {
                items.Add(new FilterItem
                {
                    Id = child.Id,
                    CompanyId = companyId,
                    DisplayName = child.Name,
                    Level = 1,
                    ParentId = site.Id
                });
            }
        }
        return items;
    }

    /// <summary>
    /// Reads the Name of any node with that id, not only company nodes. DISTINCT collapses copies
    /// across templates; if the copies have different names, which one comes first is not fixed.
    /// Returns null when no row matches.
    /// </summary>
    public async Task<string?> GetCompanyNameById(string id)
    {
        return (await Connection.QueryAsync<SQLiteHierarchyNodeInternal>(@"
                SELECT DISTINCT Name
                FROM hierarchy_nodes
                WHERE id = ?
            ", id).ConfigureAwait(continueOnCapturedContext: false)).FirstOrDefault()?.Name;
    }

    /// <summary>
    /// Removes a template's nodes and answers together, so answers never outlive their nodes;
    /// either both deletes apply or neither does.
    /// </summary>
    public async Task DeleteBlob(string routeTemplateId)
    {
        await Connection.RunInTransactionAsync(delegate (SQLiteConnection transaction)
        {
            transaction.Execute("DELETE FROM hierarchy_nodes WHERE routeTemplateId = ?", routeTemplateId);
            transaction.Execute("DELETE FROM inspection_point_answer WHERE routeTemplateId = ?", routeTemplateId);
        }).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Returns the id of one plant node in the template, or null if there is none. With several
    /// plants, LIMIT 1 without ORDER BY leaves the choice to SQLite.
    /// </summary>
    public async Task<string?> GetPlantForRouteTemplate(string id)
    {
        return (await Connection.QueryAsync<SQLiteHierarchyNodeInternal>(@"
                SELECT Id FROM hierarchy_nodes
                WHERE RouteTemplateId = ? AND node_type = 'plant'
                LIMIT 1
            ", id).ConfigureAwait(continueOnCapturedContext: false)).FirstOrDefault()?.Id;
    }

    /// <summary>
    /// Deletes nodes whose template id appears neither as a route template id nor as any route's
    /// ExternalTaskId, and returns how many rows were removed.
    /// </summary>
    public async Task<int> DeleteUnusedHierarchyNodes()
    {
        return await Connection.ExecuteAsync(@"
                DELETE FROM hierarchy_nodes AS hn
                WHERE hn.RouteTemplateId NOT IN (
                    SELECT Id FROM route_templates
                    UNION
                    SELECT ExternalTaskId FROM routes
                )
            ").ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Returns the task without awaiting it here, so no context capture is configured. DISTINCT
    /// merges the per-template copies of each point.
    /// </summary>
    public Task<List<string>> GetInspectionAndLubricationPointIds()
    {
        return Connection.QueryScalarsAsync<string>(@"
                SELECT DISTINCT hn.id
                FROM hierarchy_nodes AS hn
                WHERE hn.point_type IN (?, ?)",
            PointTypeUtils.ToString(PointType.InspectionPoint), PointTypeUtils.ToString(PointType.LubricationPoint));
    }

    /// <summary>
    /// Walks up from the node through ParentId, numbering the node 0, its parent 1 and so on. For
    /// example, point, asset, functional location come back as levels 0, 1 and 2, nearest first.
    /// </summary>
    public async Task<IEnumerable<INode>> GetAncestors(string nodeId, string routeId)
    {
        string routeTemplateId = await GetRouteTemplateId(routeId).ConfigureAwait(false);
        // The recursion is not limited to one template, so rows are filtered to the route's
        // template at the end. The explicit column list leaves out level, which is used only for
        // ordering.
        List<SQLiteHierarchyNodeInternal> ancestors = await Connection.QueryAsync<SQLiteHierarchyNodeInternal>(@"
                WITH RECURSIVE
                    ancestor AS (
                     SELECT DISTINCT
                            hn.*,
                            0 AS level
                        FROM hierarchy_nodes AS hn
                        WHERE hn.Id = ?
                        UNION
                        SELECT
                            hn.*,
                            level + 1
                        FROM hierarchy_nodes AS hn
                        JOIN ancestor a ON a.ParentId = hn.Id
                    )
                SELECT
                    a.measurement_type,
                    a.node_type,
                    a.point_type,
                    a.visualization_type,
                    a.Id,
                    a.ParentId,
                    a.QuickCollectTag,
                    a.Name,
                    a.Label,
                    a.Bearing,
                    a.Angular,
                    a.Shaft,
                    a.ShaftSide,
                    a.ComplianceStatus,
                    a.Position,
                    a.Tags,
                    a.VisualizationMinValue,
                    a.VisualizationMaxValue,
                    a.Lubricant,
                    a.LubricantVolume,
                    a.LubricantUnit,
                    a.LubricationMachineState,
                    a.LubricateInstructions,
                    a.Unit,
                    a.FixedSpeedRPM,
                    a.CustomerAssetId,
                    a.RouteTemplateId,
                    a.FunctionalLocationId,
                    a.IsUnsupported,
                    a.LocationId
                FROM ancestor AS a
                JOIN routes AS r ON r.ExternalTaskId = a.RouteTemplateId
                WHERE r.Id = ?
                  AND a.routeTemplateId = ?
                ORDER BY
                    level ASC
                ", nodeId, routeId, routeTemplateId).ConfigureAwait(continueOnCapturedContext: false);
        await PopulateAnswers(routeId, ancestors).ConfigureAwait(continueOnCapturedContext: false);
        return ancestors;
    }

    /// <summary>
    /// Answers are matched through the route's template, not the route itself, and come back in the
    /// Position order written by SetPointAnswers.
    /// </summary>
    protected async Task<List<string>> GetAnswers(string pointId, string routeId)
    {
        string query = @"
                SELECT answer.answer
                FROM routes route
                JOIN inspection_point_answer answer
                    ON answer.routeTemplateId = route.externalTaskId
                WHERE answer.pointId = ?
                    AND route.id = ?
                ORDER BY answer.position
            ";
        return await Connection.QueryScalarsAsync<string>(query, pointId, routeId).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Runs on the synchronous connection of an open transaction, so it commits or rolls back with
    /// the caller's work. The point's existing answers for this template are removed first; a null
    /// list just clears them.
    /// </summary>
    protected void SetPointAnswers(string pointId, string routeTemplateId, List<string> answers, SQLiteConnection t)
    {
        t.Table<SQLiteInspectionPointAnswer>().Delete((SQLiteInspectionPointAnswer row) => row.PointId == pointId && row.RouteTemplateId == routeTemplateId);
        if (answers != null)
        {
            // Each answer's index becomes its Position, so a list of two answers is stored as
            // positions 0 and 1, and GetAnswers returns them in that order.
            t.InsertAll(answers.Select((string answer, int position) => new SQLiteInspectionPointAnswer
            {
                Answer = answer,
                PointId = pointId,
                Position = position,
                RouteTemplateId = routeTemplateId
            }));
        }
    }

    /// <summary>
    /// Only single choice and multi choice measurements have stored answers; a null type counts as
    /// none.
    /// </summary>
    protected bool HasAnswers(MeasurementType? measurementType)
    {
        if (measurementType.HasValue)
        {
            MeasurementType valueOrDefault = measurementType.GetValueOrDefault();
            if (valueOrDefault == MeasurementType.MultiChoice || valueOrDefault == MeasurementType.SingleChoice)
            {
                return true;
            }
        }
        return false;
    }
}
