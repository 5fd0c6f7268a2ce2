/*
 * Drives a screen that lists the assets under one floc on one route, each with either its
 * measurement point cards or its compliance reason. The constructor resolves its repositories and
 * services from CoreIocContainer and takes the floc and route IDs from the payload, so the payload
 * must be populated first. InitView loads and orders the nodes into assetPointGroups and hands
 * them to the view. Resume then subscribes to compliance changes and added measurements, which
 * rebuild single groups in place through ReloadAssetGroup, and Pause undoes both. Node taps, the
 * continue button and the more-menu either navigate through the view or pass compliance work to
 * the compliance service and payload.
 */
using System;
using Foundation;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.Presenters;

public class AssetAndPointsPresenter
{
    private readonly IAssetAndPointsView view;
    private readonly string flocId;
    private readonly string routeId;
    /// <summary>
    /// Holds one group per asset in route order. InitView builds it and ReloadAssetGroup replaces
    /// entries one at a time, so a group keeps its index while the screen is shown.
    /// </summary>
    private List<AssetPointGroup> assetPointGroups;
    private readonly ISQLiteHierarchyRepository hierarchyRepository;
    private readonly ISQLiteMeasurementRepository measurementRepository;
    private readonly ISQLiteRoutesRepository routesRepository;
    private readonly ISQLiteRoutePointRepository routePointRepository;
    private readonly IPointsPagePayload pointsPagePayload;
    private readonly IComplianceService complianceService;
    private readonly ISetCompliancePayload compliancePayload;
    private readonly IMeasurementSessionService measurementSessionService;
    /// <summary>
    /// Holds the route point order loaded in InitView; ReloadAssetGroup reuses it so that a rebuilt
    /// group keeps the point order of the first build.
    /// </summary>
    private List<SQLiteRoutePoint> expectedPointOrder;
    /// <summary>
    /// Holds the added-measurement subscription between Resume and Pause.
    /// </summary>
    private IDisposable measurementSubscription;
    private readonly ILogger logger;

    public AssetAndPointsPresenter(IAssetAndPointsView view)
    {
        hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
        measurementRepository = CoreIocContainer.Resolve<ISQLiteMeasurementRepository>();
        pointsPagePayload = CoreIocContainer.Resolve<IPointsPagePayload>();
        complianceService = CoreIocContainer.Resolve<IComplianceService>();
        compliancePayload = CoreIocContainer.Resolve<ISetCompliancePayload>();
        routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
        measurementSessionService = CoreIocContainer.Resolve<IMeasurementSessionService>();
        routePointRepository = CoreIocContainer.Resolve<ISQLiteRoutePointRepository>();
        logger = CoreIocContainer.Resolve<ILogger>();

        // The IDs are copied once here, so the payload has to be populated before the presenter is
        // created; later changes to the payload are not seen.
        var payload = CoreIocContainer.Resolve<IAssetsAndPointsPayload>();
        this.routeId = payload.RouteId;
        this.flocId = payload.FlocId;

        this.view = view;
    }

    private async void OnComplianceChanged(object sender, ComplianceChangedEventArgs args)
    {
        // Events for other routes are ignored. Only assets listed both here and in the event are
        // reloaded, one after another. For example, with groups A, B, C and event IDs B, D, only B
        // is reloaded.
        if (args.RouteId == routeId)
        {
            var affectedAssets = this.assetPointGroups.Select(group => group.AssetId).Intersect(args.AssetIds).ToList();
            foreach (var assetId in affectedAssets)
            {
                await this.ReloadAssetGroup(assetId);
            }
        }
    }

    private IDisposable SubscribeToAddedMeasurements()
    {
        return measurementRepository.OnMeasurementAdded
            .Where(measurement => measurement.RouteId == this.routeId)
            .Subscribe(measurement =>
            {
                // The reload runs on the main thread because it replaces an entry in
                // assetPointGroups and calls the view.
                MainThread.BeginInvokeOnMainThread(async () => await ReloadPoint(measurement.PointId));
            });
    }

    /// <summary>
    /// Resume and Pause are meant to alternate: each Resume adds one handler and one subscription,
    /// and each Pause removes one of each.
    /// </summary>
    public void Resume()
    {
        complianceService.OnComplianceChanged += this.OnComplianceChanged;
        this.measurementSubscription = this.SubscribeToAddedMeasurements();
    }

    public void Pause()
    {
        complianceService.OnComplianceChanged -= this.OnComplianceChanged;
        // The null-conditional lets Pause run even when Resume was never called.
        this.measurementSubscription?.Dispose();
        this.measurementSubscription = null;
    }

    public async void InitView()
    {
        var floc = await hierarchyRepository.GetNodeById(flocId, routeId);
        expectedPointOrder = await routePointRepository.GetRoutePoints(routeId);
        var result = (await hierarchyRepository.GetAssetsAndPoints(routeId, flocId, null)).ToList();


        var nodeDict = new Dictionary<string, INode>();
        IList<INode> flatOrderedList;

        foreach (var node in result)
        {
            // TryAdd keeps the first node seen for a duplicate ID and drops later ones, where Add
            // would throw.
            nodeDict.TryAdd(node.Id, node);
        }

        // Orders the nodes by the route's expected point order. The next step turns this flat list
        // into one AssetPointGroup per asset through CreateViewModel.
        flatOrderedList = OrderedTreeListUtils.BuildOrderedTreeList(expectedPointOrder, nodeDict);

        try
        {
            assetPointGroups = OrderedTreeListUtils.TransformOrderedNodesToAssetGroups<AssetPointGroup>(
                flatOrderedList, (asset, points) => CreateViewModel(asset as AssetsViewNode, points.Cast<AssetsViewNode>()));
        }
        catch (TreeListException ex)
        {
            // The failure is logged with the route and floc IDs and then rethrown, so the view is
            // never given groups.
            logger.WithParam("routeId", routeId)
                .WithParam("flId", flocId)
                .Error(ex, "failed to init AssetAndPointsPresenter");
            throw;
        }

        // The continue button is shown only when the route progress for this floc equals exactly
        // 1.
        view.OnSetContinueButtonVisible(await this.routesRepository.GetRouteProgress(this.routeId, this.flocId) == 1);
        view.OnSetTitle(floc.Name);
        // The view gets a copy of the list, so in-place replacement in ReloadAssetGroup does not
        // change it; updates reach the view through OnReplaceGroup instead.
        view.OnGroupsUpdated(new List<AssetPointGroup>(assetPointGroups));
        this.view.SetAutomationIds("AssetAndPoints.button_continue", "AssetAndPoints.list");
    }

    public async void OnNodeSelected(string assetId, string pointId = null)
    {
        // A tap on an asset passes no pointId and skips the unsupported check.
        if (pointId != null)
        {
            if (await IsUnsupported(pointId))
            {
                this.view.OnAlertPointUnsupported();
                return;
            }
        }

        // The points page payload is filled before the view navigates, so the points screen opens
        // at the chosen point or asset of this floc and route.
        this.pointsPagePayload.Populate(this.flocId, this.routeId);
        this.pointsPagePayload.GoToPoint(pointId, assetId, false);
        this.measurementSessionService.DidShowDeviceNotConnectedAlert = false;
        this.view.OnShowPointsView();
    }

    private AssetPointGroup CreateViewModel(AssetsViewNode asset, IEnumerable<AssetsViewNode> points)
    {
        // Any status other than null or "OK" counts as a compliance reason. Such a group gets a
        // Compliance view model and its Points stay null; otherwise it gets point cards and
        // Compliance stays null.
        var hasComplianceReason = asset.MeasurementComplianceStatus != null &&
                                  asset.MeasurementComplianceStatus != "OK";
        var group = new AssetPointGroup()
        {
            AssetId = asset.Id,
            AssetName = asset.Name,
            HasComplianceReasonSet = hasComplianceReason,
            AssetDescription = asset.Label
        };

        if (hasComplianceReason)
        {
            group.Compliance = new AssetWithComplianceViewModel()
            {
                AssetId = asset.Id,
                Reason = ComplianceStatus.XStringFromStatus(asset.MeasurementComplianceStatus),
                ComplianceCategory = ComplianceStatus.XStringFromCategory(
                    ComplianceStatus.GetCategory(asset.MeasurementComplianceStatus))
            };
        }
        else
        {
            group.Points = CreatePointViewModels(points);
        }

        return group;
    }

    private List<PointCardViewModel> CreatePointViewModels(IEnumerable<AssetsViewNode> points)
    {
        // One measurement location can cover several point nodes, and its card combines all of
        // them.
        var measurementPointNodes = MultiNode.GetMeasurementLocations(points);
        return measurementPointNodes.Select(node =>
            {
                var individualPointNodes = points.Where(point => node.AllNodeIds.Contains(point.Id));
                // The card shows the highest alarm status among its nodes, counting a missing
                // status as NO_DATA, and counts as collected if any node has a measurement type.
                // Each location's AllNodeIds must match at least one node here, because Max throws
                // on an empty sequence.
                var alarmStatus =
                    individualPointNodes.Max(x =>
                        x.MeasurementAlarmStatus.GetValueOrDefault(AlarmStatus.NO_DATA));
                var isCollected =
                    individualPointNodes.Any(x => x.MeasurementMeasurementType != null);
                return new PointCardViewModel()
                {
                    AssetId = node.AssetId,
                    PointIds = node.AllNodeIds,
                    AlarmStatus = alarmStatus,
                    IsCollected = isCollected,
                    Name = node.Name,
                    Unsupported = node.IsUnsupported
                };
            })
            .ToList();
    }

    public void OnContinueButtonClicked()
    {
        view.OnGoBack();
    }

    public void OnMoreButtonTapped(System.Action<List<XString>, Action<int>> complianceCategorySelector)
    {

        List<(XString, Action)> options;
        // The reset option is offered, as the first entry, only when some group already has a
        // compliance reason. Both lists keep the two category options in the same order.
        if (assetPointGroups != null && assetPointGroups.Any(group => group.Compliance != null))
        {
            options = new List<(XString, Action)>()
            {
                (TK.Compliance.CanCollectData, this.ResetCompliance),
                (TK.Compliance.ComplianceNotMonitored,
                    () => BeginSettingCompliance(ComplianceCategory.NOT_MONITORED)),
                (TK.Compliance.ComplianceOutOfService,
                    () => BeginSettingCompliance(ComplianceCategory.OUT_OF_SERVICE))
            };
        }
        else
        {
            options = new List<(XString, Action)>()
            {
                (TK.Compliance.ComplianceNotMonitored,
                    () => BeginSettingCompliance(ComplianceCategory.NOT_MONITORED)),
                (TK.Compliance.ComplianceOutOfService,
                    () => BeginSettingCompliance(ComplianceCategory.OUT_OF_SERVICE))
            };
        }

        // The selector gets the titles in list order and calls back with the picked index, which
        // points into the same options list; a negative index runs nothing. For example, with a
        // compliance set, index 0 resets and index 2 starts OUT_OF_SERVICE.
        complianceCategorySelector.Invoke(options.Select(t => t.Item1).ToList(), selectedOption =>
        {
            if (selectedOption >= 0)
            {
                options[selectedOption].Item2();
            }
        });
    }

    private async System.Threading.Tasks.Task<bool> IsUnsupported(string pointId)
    {
        var node = await hierarchyRepository.GetNodeById(pointId, routeId);

        // A node that is not a measurement point is judged by its own flag. A measurement point
        // counts as unsupported only when every sibling from GetSiblings is unsupported, so one
        // supported sibling allows the tap; an empty sibling list also counts as unsupported.
        return node.PointType.GetValueOrDefault() != PointType.MeasurementPoint
            ? node.IsUnsupported
            : (await hierarchyRepository.GetSiblings(pointId, routeId)).All(n => n.IsUnsupported);
    }

    async System.Threading.Tasks.Task ReloadPoint(string pointId)
    {
        // Only groups showing point cards are searched, so a measurement for an asset that shows a
        // compliance reason triggers no reload. A point not on screen, or a call made before
        // InitView has built the groups, also just returns.
        var group = this.assetPointGroups
            ?.FirstOrDefault(g => g.Points != null && g.Points.Any(p => p.PointIds.Contains(pointId)));
        if (group == null)
        {
            return;
        }

        await this.ReloadAssetGroup(group.AssetId);
    }

    async System.Threading.Tasks.Task ReloadAssetGroup(string assetId)
    {
        // Assets that are not on screen are skipped, so a reload never adds a group.
        var index = assetPointGroups.FindIndex(g => g.AssetId == assetId);
        if (index < 0)
        {
            return;
        }

        // Passing assetId narrows the query to that one asset and its points.
        var nodes = (await this.hierarchyRepository.GetAssetsAndPoints(this.routeId, this.flocId, assetId)).ToList();
        var asset = nodes.FirstOrDefault(n => n.Type == NodeType.Asset);
        // Without the asset node there is nothing to build, and the existing group is left as it
        // is.
        if (asset == null)
        {
            return;
        }

        // ordered
        var allPoints = OrderedTreeListUtils.BuildOrderedTreeList(expectedPointOrder, nodes.GroupBy(n => n.Id).ToDictionary(g => g.Key, g => g.First() as INode))
            .Aggregate(new List<AssetsViewNode>(), (allPoints, node) =>
            {
                // The asset node itself is dropped so that only point nodes reach CreateViewModel.
                // Grouping by Id above keeps the first of any duplicate nodes, in the same way as
                // the TryAdd in InitView.
                if (node.Type == NodeType.Asset)
                {
                    return allPoints;
                }

                // Nodes that are not AssetsViewNode are left out, since CreateViewModel reads
                // AssetsViewNode fields.
                if (node is AssetsViewNode viewNode)
                {
                    return allPoints.Append(viewNode).ToList();
                }

                return allPoints;
            });

        var viewModel = CreateViewModel(asset, allPoints);

        // Replacing at the found index keeps the group's position, and the view is told about this
        // group only.
        this.assetPointGroups[index] = viewModel;
        view.OnReplaceGroup(viewModel);
    }

    private async void ResetCompliance()
    {
        // Compliance is reset per asset and only where HasCompliance reports one; each reset is
        // awaited before the next check.
        var assetIds = this.assetPointGroups.Select(group => group.AssetId).ToList();
        foreach (var assetId in assetIds)
        {
            var hasCompliance = await this.complianceService.HasCompliance(assetId, routeId);
            if (hasCompliance)
            {
                await this.complianceService.ResetCompliance(new List<string> { assetId }, routeId);
            }
        }
    }

    private async void BeginSettingCompliance(ComplianceCategory category)
    {
        var floc = await hierarchyRepository.GetNodeById(flocId, routeId);
        var assetIds = this.assetPointGroups.Select(group => group.AssetId);
        // The floc name is passed null-safe, and the payload receives every asset on this screen,
        // so the chosen category applies to all of them before the view is notified.
        this.compliancePayload.Set(category, floc?.Name, new RouteId(routeId), assetIds.ToArray());
        view.OnBeginSetCompliance();
    }
}

/// <summary>
/// Holds one asset's row group: Points is filled when HasComplianceReasonSet is false, and
/// Compliance is filled when it is true.
/// </summary>
public class AssetPointGroup : IAssetListItem
{
    public AssetListItemType Type { get; }
    public string AssetId { get; set; }
    public string AssetName { get; set; }
    public string AssetDescription { get; set; }
    public bool HasComplianceReasonSet { get; set; }
    public List<PointCardViewModel> Points { get; set; }
    public AssetWithComplianceViewModel Compliance { get; set; }
}

public class PointCardViewModel : IAssetListItem
{
    public AssetListItemType Type => AssetListItemType.PointCell;

    public string AssetId { get; set; }
    public bool Unsupported { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Holds all node IDs of one measurement location; ReloadPoint matches an added measurement's
    /// PointId against this set.
    /// </summary>
    public IEnumerable<string> PointIds { get; set; }
    public bool IsCollected { get; set; }
    public AlarmStatus AlarmStatus { get; set; }
}

public class AssetWithComplianceViewModel : IAssetListItem
{
    public AssetListItemType Type => AssetListItemType.ComplianceCell;
    public XString ComplianceCategory { get; set; }
    public XString Reason { get; set; }

    public string AssetId { get; set; }
}
