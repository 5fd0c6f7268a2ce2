/*
 * Downloads route instances and rewalkable route templates for a set of plants over GraphQL and
 * mirrors them into the local SQLite repositories. DownloadRoutes fetches plants in concurrent
 * batches of five and merges their hierarchies. For each instance and template it builds a
 * route-specific tree with CreateRouteTree, derives alarm thresholds and sensor settings from
 * those nodes, and replaces the stored hierarchy. It then deletes some local routes and templates
 * the server no longer returned, stores custom node ids, and exposes asset image and additional
 * file descriptors through public properties. Any exception is added to syncErrors and logged, and
 * the result keeps DidSucceed false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Extensions;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using Sensor.Sensors.QuickCollect;
using Foundation;

namespace BrilaNor.Core.Data.Sync;

public class GraphQlRoutesDownloader : IGraphQlRoutesDownloader
{
        
	private readonly IGraphQLApi graphQlApi;
	private readonly IBraretoRoutesApi routesApi;

	private readonly ISQLiteRoutesRepository routesRepository;
	private readonly ISQLiteRoutePointRepository routePointsRepository;
	private readonly ISQLiteHierarchyRepository hierarchyRepository;
	private readonly ISQLiteRouteTemplatesRepository routeTemplatesRepository;
	private readonly ISQLiteAlarmThresholdRepository alarmThresholdsRepository;
	private readonly ISQLiteSensorSettingsRepository configurationsRepository;
	private readonly ISQLiteCustomNodeIdRepository customNodeIdRepository;
	private readonly ISQLiteRouteTemplatePointRepository routeTemplatePointRepository;
		
	private readonly ILogger logger;

	/// <summary>
	/// Both lists are assigned near the end of a DownloadRoutes run; a run that is cancelled or
	/// throws before that point leaves their earlier value, which is null before any run.
	/// </summary>
	public List<AssetImageInfo> AssetImageInfos { get; private set; }
	public List<AdditionalFile> AdditionalFiles { get; private set; }
	/// <summary>
	/// Called after each plant batch with the caller's step number and a completion fraction; it
	/// may be left null.
	/// </summary>
	public Action<int, double> IncrementProgressAction { get; set; }
	public GraphQlRoutesDownloader(
		IGraphQLApi graphQlApi,
		IBraretoRoutesApi routesApi,
		ISQLiteRoutesRepository routesRepository,
		ISQLiteRoutePointRepository routePointsRepository,
		ISQLiteHierarchyRepository hierarchyRepository,
		ISQLiteRouteTemplatesRepository routeTemplatesRepository,
		ISQLiteAlarmThresholdRepository alarmThresholdsRepository,
		ISQLiteSensorSettingsRepository configurationsRepository,
		ISQLiteCustomNodeIdRepository customNodeIdRepository,
		ISQLiteRouteTemplatePointRepository routeTemplatePointRepository,
		ILogger logger)
	{
		this.graphQlApi = graphQlApi;
		this.routesApi = routesApi;
		this.routesRepository = routesRepository;
		this.routePointsRepository = routePointsRepository;
		this.hierarchyRepository = hierarchyRepository;
		this.routeTemplatesRepository = routeTemplatesRepository;
		this.alarmThresholdsRepository = alarmThresholdsRepository;
		this.configurationsRepository = configurationsRepository;
		this.customNodeIdRepository = customNodeIdRepository;
		this.routeTemplatePointRepository = routeTemplatePointRepository;
		this.logger = logger;
	}
	/// <summary>
	/// syncErrors and plants must be non-null. Cancellation is checked only between plant batches,
	/// and the token is also passed to each GraphQL request. Every early exit returns DidSucceed
	/// false with zero counts.
	/// </summary>
	public async Task<DownloadResult> DownloadRoutes(
		string companyId,
		List<IHierarchyAccess> plants,
		CancellationToken cancellationToken,
		List<SyncErrorObject> syncErrors,
		int currentStep,
		bool assetImages,
		bool additionalFiles)
	{
		var hierarchy = new List<GraphQLNodeV2>();
		var instances = new List<GraphQLInstance>();
		var rewalkables = new List<GraphQLTemplate>();
		var result = new DownloadResult { DidSucceed = false };

		try
		{
			// Starts at 1 and grows by each batch's size, so with 10 plants the fraction reported
			// after the first batch of five is 6/10.
			var completedCount = 1;
			var responses = new List<RoutesResponseV2>();
			// Requests within a batch of up to five run concurrently; batches run one after
			// another. If any request throws, WhenAll rethrows and the catch below handles it.
			foreach (var plantBatch in plants.Batch(5))
			{
				var batchResponses = await Task.WhenAll(
					plantBatch.Select(
						p => graphQlApi.GetRoutesV2(p.NodeId, assetImages, additionalFiles, cancellationToken))
					);

				responses.AddRange(batchResponses);
				
				completedCount += plantBatch.Count;
				var progress = (double)completedCount / plants.Count;
				IncrementProgressAction?.Invoke(currentStep, progress);

				// Nothing has been written locally yet, because every repository write happens
				// only after all batches finish.
				if (cancellationToken.IsCancellationRequested)
				{
					return result;
				}
			}

			// The same node can come back for several plants; DistinctBy keeps the first per Id,
			// which the ToDictionary below needs to avoid a duplicate-key exception. Instances and
			// rewalkables are not de-duplicated.
			hierarchy.AddRange(responses.SelectMany(r => r.Hierarchy));
			instances.AddRange(responses.SelectMany(r => r.Instances));
			rewalkables.AddRange(responses.SelectMany(r => r.Rewalkables));
			hierarchy = hierarchy.DistinctBy(node => node.Id).ToList();

			var hierarchyDict = hierarchy.ToDictionary(n => n.Id);

			// Holds every stored route for the company; each returned instance is removed from it,
			// so whatever is left is a candidate for deletion.
			var instancesToDelete = (await routesRepository.GetRoutes(companyId)).ToDictionary(route => route.Id);

			foreach (var route in instances)
			{
				await AddOrUpdateRoute(route);

				if (route.PointOrder?.Any() == true)
				{
					await routePointsRepository.SetRoutePointIds(
						route.Id, route.PointOrder.Select(po => po.Id));
				}

				instancesToDelete.Remove(route.Id);
				// The tree, alarms and settings are stored under the route's template id, not the
				// instance id.
				var result2 = CreateRouteTree(hierarchyDict, route.PointOrder, route.TemplateId);
				var localPoints = result2.Values.Where(n => n.Type == NodeType.Point).ToList();
				var alarms = CreatePointAlarms(hierarchyDict, localPoints);
				var configs = CreateConfigs(hierarchyDict, localPoints, route.TemplateId);
				await hierarchyRepository.ReplaceRouteHierarchyNew(route.TemplateId, result2.Values.ToList());
				await alarmThresholdsRepository.BulkInsert(alarms, route.TemplateId, true);
				await configurationsRepository.InsertOrReplace(configs, route.TemplateId, true);
			}

			// Runs after every instance is stored; only instances whose status is Sent are
			// reported back as RECEIVED.
			await MarkSentRoutesAsReceived(instances);

			// Routes never synced (SyncedAt at its minimum) and routes synced since local midnight
			// are kept even though the server no longer returned them.
			var deleteIds = instancesToDelete.Values.Where(r => r.SyncedAt > DateTime.MinValue && !FinishedToday(r))
				.Select(r => r.Id).ToList();
			await DeleteLocalRoutes(deleteIds);

			foreach (var rewalkable in rewalkables)
			{
				if (rewalkable.PointOrder?.Any() == true)
				{
					await routeTemplatePointRepository.SetRouteTemplatePointIds(
						rewalkable.Id, rewalkable.PointOrder.Select(po => po.Id));
				}

				var result2 = CreateRouteTree(hierarchyDict, rewalkable.PointOrder, rewalkable.Id);
				var localPoints = result2.Values.Where(n => n.Type == NodeType.Point).ToList();
				var alarms = CreatePointAlarms(hierarchyDict, localPoints);
				var configs = CreateConfigs(hierarchyDict, localPoints, rewalkable.Id);
				await hierarchyRepository.ReplaceRouteHierarchyNew(rewalkable.Id, result2.Values.ToList());
				await alarmThresholdsRepository.BulkInsert(alarms, rewalkable.Id, true);
				await configurationsRepository.InsertOrReplace(configs, rewalkable.Id, true);

				var template = new SQLiteRouteTemplate()
				{
					Id = rewalkable.Id, Name = rewalkable.Name, ETag = "unused"
				};
				await routeTemplatesRepository.AddTemplate(template, true);
			}

			// A local template is cleaned up only when the server did not return it and no local
			// route references it through ExternalTaskID; the routes are read after the deletions
			// above.
			var localTemplates = await routeTemplatesRepository.GetRewalkableRouteTemplatesFiltered(companyId);
			var braretoTemplateIds = rewalkables.Select(r => r.Id);

			var localRoutes = await routesRepository.GetAllRoutes();
			var localRoutesTemplateIds = localRoutes.Select(r => r.ExternalTaskID);

			var localTemplatesToCleanup = localTemplates
				.Where(t => !braretoTemplateIds.Contains(t.Id))
				.Where(t => !localRoutesTemplateIds.Contains(t.Id))
				.Select(t => t.Id)
				.ToList();
			await CleanRewalkableRoutes(localTemplatesToCleanup);
			
			var allAssets = hierarchy.Where(n => n.Type == "asset").ToList();
			
			foreach (var asset in allAssets)
			{
				// A timestamp of 0 means none was found or it did not parse, so such assets are
				// skipped.
				var (customId, timestamp) = ParseCustomNodeId(asset.Metadata);
				if (timestamp != 0)
				{
					await customNodeIdRepository.ReplaceIfNewer(asset.Id, customId, timestamp, CustomIdOrigin.Remote);
				}
			}
			
			AssetImageInfos = allAssets
				.Where(asset => asset.AssetImage != null)
				.Select(a => a.GetAssetImageInfo())
				.ToList();

			// Only inspection and lubrication point nodes that carry additional files contribute.
			var allPoints = hierarchy.Where(n => !n.AdditionalFiles.IsNullOrEmpty() && (n.Type == "inspection_point" || n.Type == "lubrication_point"));
			AdditionalFiles = allPoints.SelectMany(p => p.GetAdditionalFiles()).ToList();

			// Cleanup runs only after every route and template hierarchy has been replaced.
			await RemoveUnusedHierarchyNodes();
			await RemoveOrphanedRouteInstances();
			await InvalidateAllRouteTemplateETags();
		}
		catch (Exception ex)
		{
			// Failures after some writes also end here; this method does not undo the writes
			// already made.
			syncErrors.Add(new SyncErrorObject { ErrorType = SyncErrorType.GQL, Message = ex.Message });
			var log = logger.WithParam("companyId", companyId);
			// Unstable-network errors log as warnings, while GraphQL errors also log the server's
			// error text.
			if (ex.IsUnstableNetwork())
			{
				log.Warn(ex, "Error while downloading routes using GQL");
			}
			else if (ex is GraphQLApi.GraphQLException gqlEx)
			{
				log.WithParam("gqlErrors", gqlEx.ErrorsAsString).Error(ex, "Error while downloading routes using GQL");
			}
			else
			{
				log.Error(ex, "Error while downloading routes using GQL");
			}
			return result;
		}

		// Counts come from the raw returned lists, so an instance or template returned for two
		// plants counts twice.
		result.InstanceCount = instances.Count;
		result.TemplateCount = rewalkables.Count;
		result.DidSucceed = true;
		return result;
	}

	/// <summary>
	/// Produces a setting only for points whose node has a Config that converts to non-null
	/// settings. The indexer expects every point id in the hierarchy, which holds because the
	/// points come from a tree built from that same dictionary.
	/// </summary>
	private static List<SQLiteSensorSettings> CreateConfigs(
		IReadOnlyDictionary<string, GraphQLNodeV2> hierarchy,
		IEnumerable<SQLiteHierarchyNodeInternal> points,
		string templateId)
	{
		var configs = new List<SQLiteSensorSettings>();
		foreach (var point in points)
		{
			var config = hierarchy[point.Id]?.Config?.ToSensorSettings(point.Id);
			if (config is not null)
			{
				configs.Add(SQLiteSensorSettings.FromBusinessObject(config, templateId));
			}
		}

		return configs;
	}

	/// <summary>
	/// Adds one threshold per point found in the hierarchy; Append followed by ToList copies the
	/// list at each step.
	/// </summary>
	private static List<AlarmThreshold> CreatePointAlarms(
		IReadOnlyDictionary<string, GraphQLNodeV2> hierarchy,
		IEnumerable<SQLiteHierarchyNodeInternal> points)
	{
		return points.Aggregate(new List<AlarmThreshold>(), (list, point) =>
		{
			return hierarchy.TryGetValue(point.Id, out var nodeV2) ? list.Append(nodeV2.ToAlarmThreshold()).ToList() : list;
		});
	}


	/// <summary>
	/// For each point it climbs ParentId links from the point to the root, storing every node it
	/// reaches, so the result holds the route's points and all their ancestors keyed by id. A node
	/// shared by several points is stored once.
	/// </summary>
	public static Dictionary<string, SQLiteHierarchyNodeInternal> CreateRouteTree(
		Dictionary<string, GraphQLNodeV2> hierarchy,
		IEnumerable<GraphQLPointOrder> pointOrder,
		string templateId)
	{
		// The whole hierarchy is converted again on each call, so every route gets its own node
		// objects tagged with its template id, and the changes below never carry over to another
		// route.
		var allHierarchyElements = ToHierarchyNodeDictionary(hierarchy, templateId);

		var result = new Dictionary<string, SQLiteHierarchyNodeInternal>();

		foreach (var pointId in pointOrder.Select(p => p.Id))
		{
			var currentId = pointId;
			while (currentId != null)
			{
				// Also ends the climb when the point id itself is absent, so result[pointId] below
				// is only read after the point was stored.
				if (!allHierarchyElements.TryGetValue(currentId, out var current))
				{
					// this means we have a partial hierarchy in case of missing permissions for some parent nodes
					// not really a way to be more clever than this
					break;
				}

				result[current.Id] = current;
				currentId = current.ParentId;

				// By the time the climb reaches a functional location, the point's parent and
				// grandparent are already in result, so the lookups in SetFunctionalLocationId
				// succeed.
				if (current.Type == NodeType.FunctionalLocation)
				{
					SetFunctionalLocationId(result[pointId], result);
				}

				if (current.Type == NodeType.MeasurementLocation)
				{
					SetMeasurementLocationIdAndPosition(result[pointId], result);
				}

				// The first node handled on each climb is the point itself.
				if (current.Type == NodeType.Point)
				{
					var pointGraphQLNode = hierarchy[current.Id];
					current.IsUnsupported = IsPointUnsupported(current.MeasurementType, current.PointType,
						pointGraphQLNode.Config?.ExternalSensorUsage);
				}
			}
		}

		return result;
	}

	private static Dictionary<string, SQLiteHierarchyNodeInternal> ToHierarchyNodeDictionary(
		Dictionary<string, GraphQLNodeV2> hierarchy, string templateId)
	{
		return hierarchy.Values.Aggregate(new Dictionary<string, SQLiteHierarchyNodeInternal>(),
			(res, node) =>
			{
				res.TryAdd(node.Id, GraphQlNodeToHierarchyNode(node, templateId));
				return res;
			});
	}

	/// <summary>
	/// For point, measurement location, then functional location, all three get the functional
	/// location's ParentId; for point under an asset, both get the asset's ParentId. Example: P
	/// under M under F under A gives P, M and F FunctionalLocationId A. Any other parent type
	/// leaves the fields unchanged.
	/// </summary>
	private static void SetFunctionalLocationId(SQLiteHierarchyNodeInternal point,
		Dictionary<string, SQLiteHierarchyNodeInternal> pointsAndAncestors)
	{
		var parent = pointsAndAncestors[point.ParentId]; //parent of point
		switch (parent.Type) 
		{
			case NodeType.MeasurementLocation:
				//if the parent is a measurement location, then its parent is the functional location
				var functionalLocation = pointsAndAncestors[parent.ParentId];
				functionalLocation.FunctionalLocationId = functionalLocation.ParentId; //propagation
				parent.FunctionalLocationId = functionalLocation.ParentId; //propagation
				point.FunctionalLocationId = functionalLocation.ParentId;
				break;
			case NodeType.Asset:
				parent.FunctionalLocationId = parent.ParentId;
				point.FunctionalLocationId = parent.ParentId; // the parent is the functional location
				break;
		}
	}

	/// <summary>
	/// Changes nothing unless the point's direct parent is a measurement location.
	/// </summary>
	private static void SetMeasurementLocationIdAndPosition(SQLiteHierarchyNodeInternal point,
		Dictionary<string, SQLiteHierarchyNodeInternal> pointsAndAncestors)
	{
		var parent = pointsAndAncestors[point.ParentId]; //parent of point
		if (parent.Type == NodeType.MeasurementLocation)
		{
			point.LocationId = parent.Id;
			point.Position = parent.Position; //if measurement location, the position is the one of the parent
		}
	}


	/// <summary>
	/// Example: a lubrication point with no measurement type is supported, an inspection point with
	/// none is not, and a temperature point with the external sensor enabled is not.
	/// </summary>
	private static bool IsPointUnsupported(MeasurementType? measurementType, PointType? pointType, string externalSensorUsage)
	{
		if (measurementType == null && pointType != PointType.LubricationPoint)
		{
			return true;
		}

		if (measurementType == MeasurementType.Temperature
		    && externalSensorUsage == "ExternalSensorUsage_ENABLED")
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Point types are tried first; only when the type is not a point type is it parsed as a node
	/// type, and an unparseable type leaves the node's default.
	/// </summary>
	private static SQLiteHierarchyNodeInternal GraphQlNodeToHierarchyNode(GraphQLNodeV2 from, string routeTemplateId)
	{
		var node = new SQLiteHierarchyNodeInternal
		{
			Id = from.Id,
			ParentId = from.ParentId,
			Name = from.Label,
			Label = from.Description,
			Angular = from.Orientation,
			Position = from.Position,
		};

		if (!from.Shafts.IsNullOrEmpty())
		{
			var shaft = from.Shafts.FirstOrDefault();
			node.Shaft = shaft.Id;
			node.FixedSpeedRPM = shaft.Rpm;
		}

		node.Position = from.Position;

		if (PointTypeUtils.TryParse(from.Type, out var pt))
		{
			node.Type = NodeType.Point;
			node.PointType = pt;
			// Falls back to InspectionType when MeasurementType is null or empty.
			if (MeasurementTypeUtils.TryParse(string.IsNullOrEmpty(from.MeasurementType) ? from.InspectionType : from.MeasurementType, out var mt))
			{
				node.MeasurementType = mt;
			}
		}
		else
		{
			if (NodeTypeUtils.TryParse(from.Type, out var nt))
			{
				node.Type = nt;

				// For a measurement location this repeats the first shaft's rpm, or sets 0 when
				// there are no shafts.
				if (nt == NodeType.MeasurementLocation)
				{
					node.FixedSpeedRPM = from.Shafts?.FirstOrDefault()?.Rpm ?? 0;
				} 
			}
		}

		node.Unit = from.Unit;

		node.Answers = from.Choices?.Select(c => c.Answer).ToList();

		// The visualization type is set only when it parses, while min and max are copied
		// regardless.
		if (from.Visualization.Type != null
		    && VisualizationTypeUtils.TryParse(from.Visualization.Type, out var vt))
		{
			node.VisualizationType = vt;
		}

		node.VisualizationMinValue = from.Visualization.MinValue;
		node.VisualizationMaxValue = from.Visualization.MaxValue;
		
		node.LubricantVolume = from.LubricantQuantity?.Value ?? 0f;
		node.Lubricant = from.Lubricant;
		node.LubricantUnit = from.LubricantQuantity?.Unit;
		node.LubricateInstructions = from.LubricateInstructions;
		node.LubricationMachineState = MachineStateConverter.Parse(from.LubricationActivityAssetState);
		node.RouteTemplateId = routeTemplateId;

		node.Tags = MetadataToTags(from.Metadata);
		// Key of the first metadata entry whose key starts with the quick-collect prefix, or null
		// when none does.
		node.QuickCollectTag = from.Metadata.FirstOrDefault(m => m.Key.StartsWith("__quickCollect_point-", StringComparison.Ordinal))?.Key;
		return node;
	}

	/// <summary>
	/// Example: customNodeId "X" with customNodeIdTimestamp "1700" gives ("X", 1700). A missing or
	/// non-numeric timestamp gives timestamp 0 even when the id is present.
	/// </summary>
	public static (string customId, long timestamp) ParseCustomNodeId(List<GraphQLMetadata> metadata)
	{
		if (!metadata.Any())
		{
			return (null, 0);
		}

		var customId = metadata.FirstOrDefault(tag => tag.Key.Equals("customNodeId", StringComparison.Ordinal))?.Value;
		var timestampString = metadata.FirstOrDefault(tag => tag.Key.Equals("customNodeIdTimestamp", StringComparison.Ordinal))?.Value;

		if (!string.IsNullOrEmpty(timestampString)
		    && long.TryParse(timestampString, out var timestamp))
		{
			return (customId, timestamp);
		}

		return (customId, 0);
	}

	/// <summary>
	/// Example: entries a=1 and b with an empty value give "a=1,b". Null or empty metadata gives
	/// null.
	/// </summary>
	public static string MetadataToTags(IList<GraphQLMetadata> metadata)
	{
		return metadata is not null && metadata.Any()
			? string.Join(",", metadata.Select(MetadataToTag))
			: null;
	}

	private static string MetadataToTag(GraphQLMetadata metadata)
	{
		return metadata.Key + (string.IsNullOrEmpty(metadata.Value) ? string.Empty : "=" + metadata.Value);
	}

	/// <summary>
	/// Deletes each template's blob one by one, then the points of all given templates in one call.
	/// </summary>
	private async Task CleanRewalkableRoutes(IList<string> remoteRouteTemplateIds)
	{
		foreach (var templateId in remoteRouteTemplateIds)
		{
			await routeTemplatesRepository.DeleteBlob(templateId);
		}
		
		await routeTemplatePointRepository.DeleteRouteTemplatePoints(remoteRouteTemplateIds);
	}

	/// <summary>
	/// True when SyncedAt, converted to local time, is later than today's local midnight; a null
	/// route gives false.
	/// </summary>
	private static bool FinishedToday(RouteSlim route)
	{
		return route?.SyncedAt is { } synced && synced.ToLocalTime() > DateTime.Now.Date;
	}

	private async Task DeleteLocalRoutes(IList<string> routeIds)
	{
		await routesRepository.DeleteMany(routeIds);
		await routePointsRepository.DeletePoints(routeIds);
	}

	private async Task MarkSentRoutesAsReceived(List<GraphQLInstance> instances)
	{
		// Up to 40 status updates run at once.
		await AsyncUtils.RunWithConcurrency(40,
			instances.Where(r => r.Status == RouteStatusUtil.ToString(RouteStatus.Sent)),
			async route =>
			{
				await routesApi.SetRouteStatus(route.Id, ApiRouteStatus.RECEIVED);
			});
	}

	private async Task AddOrUpdateRoute(GraphQLInstance route)
	{
		// An unparseable date leaves the default DateTimeOffset, which gives a large negative
		// millisecond value.
		DateTimeOffset.TryParse(route.DueDate, out var dueDate);
		DateTimeOffset.TryParse(route.CreatedAt, out var created);

		await routesRepository.AddOrUpdate(new Route
		{
			Id = route.Id,
			Name = route.Name,
			TemplateId = route.TemplateId,
			DueDate = dueDate.ToUnixTimeMilliseconds(),
			Created = created.ToUnixTimeMilliseconds(),
			IsLocallyCreated = false,
			Status = RouteStatusUtil.TryParse(route.Status, out var status) ? status : RouteStatus.New
		});
	}
	
	private async Task RemoveUnusedHierarchyNodes()
	{
		var count = await hierarchyRepository.DeleteUnusedHierarchyNodes();
		logger.Debug($"hierarchy cleanup deleted {count} nodes");
	}

	/// <summary>
	/// Uses the same keep rules as the instance cleanup, and also keeps ad hoc routes.
	/// </summary>
	private async Task RemoveOrphanedRouteInstances()
	{
		var localOrphanedRouteInstances = await routesRepository.GetOrphanedRoutes();
		var orphanedRouteIds = localOrphanedRouteInstances.Where(r => r.SyncedAt > DateTime.MinValue && !FinishedToday(r) && !r.IsAdHoc).Select(r => r.Id).ToList();
		await DeleteLocalRoutes(orphanedRouteIds);
	}
	
	/// <summary>
	/// Invalidates every template's ETag, including templates just stored with the placeholder.
	/// </summary>
	private Task InvalidateAllRouteTemplateETags()
	{
		return routeTemplatesRepository.InvalidateAllETags();
	}

	/// <summary>
	/// Counts are set only on success; otherwise both stay 0.
	/// </summary>
	public struct DownloadResult
	{
		public bool DidSucceed { get; set; }
		public int InstanceCount { get; set; }
		public int TemplateCount { get; set; }
	}
}
