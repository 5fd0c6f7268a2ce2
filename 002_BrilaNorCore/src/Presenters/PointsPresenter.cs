/*
 * Drives a page that steps through one functional location of a route, one entry at a time: asset
 * entries, grouped measurement points and, on ad-hoc routes, a trailing summary entry. InitView
 * must run first. It builds the ordered nodes list with compliance flags and metadata counts,
 * picks the starting nodeIndex, then hooks payload events and measurement observables. Every
 * navigation and button handler reads that shared list and index. Previous and next skip over the
 * points of an asset flagged with compliance. DisposeSubs detaches what InitView attached, and
 * DoneTapped can wipe an ad-hoc route's stored data before closing.
 */
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.AssetImage.Cache;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace BrilaNor.Core.Presenters
{
    public class PointsPresenter
    {

        /// <summary>
        /// Null until Populate runs, so handlers that can fire before InitView completes check it
        /// before indexing.
        /// </summary>
        List<MegaNode> nodes;
        readonly string routeId;
        readonly string flocId;
        readonly string initialAssetId;
        readonly string initialPointId;
        readonly IPointsPagePayload pointsPagePayload;
        readonly INodesView view;
        readonly IMetaDataService metaDataService;
        readonly ISQLiteHierarchyRepository hierarchyRepository;
        IDisposable measurementAddedSubscription;
        IDisposable measurementDeletedSubscription;
        readonly IMetadataPayload metadataPayload;
        private readonly IComplianceService complianceService;
        private readonly ISQLiteRoutesRepository routesRepository;
        private readonly ISQLiteMeasurementRepository measurementRepository;
        private readonly ISQLiteSensorSettingsRepository sensorSettingsRepository;
        private readonly ISQLiteMetadataRepository metadataRepository;
        private readonly ISQLiteRoutePointRepository routePointRepository;
        readonly ILogger logger;
        /// <summary>
        /// -1 means no entry has been chosen yet. Populate only picks a starting index while it is
        /// -1, so a repeated InitView keeps the current position.
        /// </summary>
        int nodeIndex = -1;
        private bool isAdHocRoute;

        public PointsPresenter(INodesView view)
            : this(
                view: view,
                pointsPagePayload: CoreIocContainer.Resolve<IPointsPagePayload>()) { }

        PointsPresenter(INodesView view,
            IPointsPagePayload pointsPagePayload)
        {
            this.view = view;
            this.pointsPagePayload = pointsPagePayload;
            routeId = pointsPagePayload.RouteId;
            flocId = pointsPagePayload.FlocId;
            initialAssetId = pointsPagePayload.AssetId;
            initialPointId = pointsPagePayload.PointId;
            metaDataService = CoreIocContainer.Resolve<IMetaDataService>();
            hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
            metadataPayload = CoreIocContainer.Resolve<IMetadataPayload>();
            complianceService = CoreIocContainer.Resolve<IComplianceService>();
            routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
            measurementRepository = CoreIocContainer.Resolve<ISQLiteMeasurementRepository>();
            sensorSettingsRepository = CoreIocContainer.Resolve<ISQLiteSensorSettingsRepository>();
            metadataRepository = CoreIocContainer.Resolve<ISQLiteMetadataRepository>();
            routePointRepository = CoreIocContainer.Resolve<ISQLiteRoutePointRepository>();
            logger = CoreIocContainer.Resolve<ILogger>();

            // The cache is cleared only when the resolved provider is the caching implementation;
            // for any other provider the cast gives null and nothing happens.
            var cachingProvider =
             CoreIocContainer.Resolve<IAssetImageProvider>() as CachingAssetImageProvider;
            cachingProvider?.ClearCache();
        }

        /// <summary>
        /// True for grouped measurement locations and also for single nodes that are quick-collect
        /// or signature measurements.
        /// </summary>
        public static bool IsMeasurementLocationNode(MultiNode node) => node is MeasurementLocation || node.IsQuickCollectMeasurement || node.IsSignatureMeasurement();

        private void ShowAdditionalFilesButtonForCurrentNode(MultiNode node)
        {
            // Payload events can arrive before Populate has built the list.
            if (nodes == null)
                return;
            // Events for points other than the one on screen are ignored. The summary entry has a
            // null Node, so the null-conditional makes it never match.
            if (nodes[nodeIndex].Node?.PointId == node.PointId)
            {
                view.SetShowAdditionalFileButton();
            }
        }

        private void OnComplianceChanged(object sender, ComplianceChangedEventArgs args)
        {
            if (args.AssetIds == null)
                return;
            // Only the first entry whose asset id is in the event is updated. When assets are
            // shown, that is normally the asset entry, since it precedes its points.
            var assetNode = nodes?.Find(m => m.Node != null && args.AssetIds.Contains(m.Node.AssetId));
            if (assetNode != null)
            {
                // Compliance is set for any non-empty status other than "OK"; a null, empty or
                // "OK" status clears it.
                assetNode.HasCompliance = !string.IsNullOrEmpty(args.Status) && args.Status != "OK";
                // Compliance decides whether next skips to the following asset, so the continue
                // and next buttons are recomputed from the current index.
                var hasNextNode = TryGetNextNodeIndex(out var _);
                view.SetShowContinueButton(hasNextNode);
                view.SetNextButtonHidden(!hasNextNode);
            }
        }

        public void DisposeSubs()
        {
            measurementAddedSubscription?.Dispose();
            measurementDeletedSubscription?.Dispose();

            metadataPayload.OnCountChanged -= UpdateMetaDataCount;
            complianceService.OnComplianceChanged -= OnComplianceChanged;
            pointsPagePayload.OnAdditionalFilesExistForNode -= ShowAdditionalFilesButtonForCurrentNode;
        }

        private async void OnMeasurementChanged(bool added, bool animateProgressChange)
        {
            // The summary entry has no point whose progress or measurements could change, so
            // nothing is refreshed while it is shown.
            if (routeId == null || flocId == null || nodes.Count == 0 || nodes[nodeIndex].IsSummary)
                return;
            var progress = await routesRepository.GetRouteProgress(routeId, flocId);
            // Continue is shown when a measurement was just added, when the current entry is an
            // asset, or when the current point already has a measurement on this route. The
            // repository is only queried when the first two checks fail.
            var showContinueButton = added || nodes[nodeIndex].Node.Node.Type == NodeType.Asset ||
                                     await measurementRepository.HasMeasurementForPoint(nodes[nodeIndex].Node, routeId);
            // The view calls are posted to the main thread, whichever thread raised the
            // measurement notification.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                view.SetFunctionalLocationProgress(progress, animateProgressChange);
                view.SetShowContinueButton(showContinueButton);
            });
        }

        async Task Populate()
        {
            if (pointsPagePayload == null ||
                routeId == null ||
                flocId == null)
            {
                // Leaving an empty list lets InitView skip ShowNode, so no entry is shown after
                // the alert.
                view.ShowInsufficientDataErrorAlert(TK.ErrorOccurred, TK.AssetPage.InsufficientData);
                nodes = new List<MegaNode>();
                return;
            }

            isAdHocRoute = await routesRepository.IsAdHocRoute(new RouteId(pointsPagePayload.RouteId));

            nodes = await GetNodesList(routeId, flocId);
            // The summary entry has no Node and takes the first entry's asset name, or null if the
            // list is empty.
            if (isAdHocRoute)
                nodes.Add(new MegaNode { IsSummary = true, AssetName = nodes.FirstOrDefault()?.AssetName });

            var node = await hierarchyRepository.GetNodeById(flocId, routeId);
            view.SetTitle(node.Name);

            // Populate fills nodes first, so the index lookups below search the list just built.
            if (nodeIndex == -1)
                nodeIndex = GetInitialNodeIndex();
        }

        /// <summary>
        /// Priority is the payload's point id, then its asset id, then the first entry. For
        /// example, if the point id is one of the sub-node ids of a grouped location at index 4,
        /// the result is 4 even when the asset id also matches index 0.
        /// </summary>
        int GetInitialNodeIndex()
        {
            if (initialPointId is { } pointId)
            {
                var index = nodes.FindIndex(node => node.Node.AllNodeIds.Contains(pointId));
                if (index >= 0) return index;
            }

            if (initialAssetId is { } assetId)
            {
                var index = nodes.FindIndex(node => node.Node.AssetId == assetId);
                if (index >= 0) return index;
            }

            return 0;
        }

        async Task<List<MegaNode>> GetNodesList(string rId, string flId)
        {
            // The hierarchy supplies the location's points and the route-point repository supplies
            // their route order. Both feed the ordered tree that is split into per-asset groups.
            var allPoints = await hierarchyRepository.GetRoutePoints(rId, flId);
            var routePoints = await routePointRepository.GetRoutePoints(rId);
            var orderedNodes = OrderedTreeListUtils.BuildOrderedTreeList(routePoints, allPoints);

            try
            {
                // Each group goes through BuildMegaNodesFn and the groups are flattened into one
                // list. Asset entries come before their points unless HideAsset is set.
                var megaNodes = OrderedTreeListUtils
                    .TransformOrderedNodesToAssetGroups(orderedNodes, BuildMegaNodesFn(pointsPagePayload.HideAsset))
                    .SelectMany(l => l)
                    .ToList();
                
                foreach (var node in megaNodes)
                {
                    // Only asset entries query compliance; every other entry gets false.
                    node.HasCompliance = node.Node is AssetNode && await complianceService.HasCompliance(node.Node.AssetId, rId);

                    var nodeMl = node.Node as MeasurementLocation;
                    // A grouped location stores its metadata under the sub-node with the smallest
                    // PointId. UpdateMetaDataCount and PrepareMetadataPayload use the same rule,
                    // so the counts match the metadata view.
                    var pointId = nodeMl != null ? FirstSubNodeId(nodeMl) : node.Node.PointId;

                    var metadataCounts = await metaDataService.GetCounts(pointId, rId);
                    node.PhotoCount = metadataCounts[MetaDataType.Photo];
                    node.AudioCount = metadataCounts[MetaDataType.Audio];
                    node.NoteCount = metadataCounts[MetaDataType.Note];
                }

                return megaNodes;
            }
            catch (TreeListException ex)
            {
                // Only errors from the grouping and counting steps are caught. They are logged
                // with the route and location ids and rethrown to InitView's caller.
                logger.WithParam("routeId", rId).WithParam("flId", flId)
                    .Error(ex, "failed to get nodes list for NodesPresenter");
                throw;
            }
        }

        /// <summary>
        /// Creates a MegaNode builder for a specific group: An Asset with its list of point.
        /// MultiNode MeasurementLocations are generated here as well.
        /// Parameter <c>hideAsset</c> specifies whether the created MegaNodes should show an Asset.
        /// </summary>
        public static Func<INode, List<INode>, List<MegaNode>> BuildMegaNodesFn(bool hideAsset) => (asset, points) =>
        {
            // Points that share a measurement location come back as one MultiNode each, and every
            // resulting entry carries the asset's name for the page header.
            var groupedPoints = MultiNode.GetMeasurementLocations(points);

            var megaNodes = new List<MegaNode>();
            if (!hideAsset)
                megaNodes.Add(new MegaNode
                {
                    Node = new AssetNode(asset),
                    AssetName = asset.Name
                });

            megaNodes.AddRange(groupedPoints.Select(mn =>
                new MegaNode { Node = mn, AssetName = asset.Name }));

            return megaNodes;
        };

        /// <summary>
        /// Runs when the metadata payload reports a count change. It reloads counts only for the
        /// entry on screen and pushes them to the view.
        /// </summary>
        private async void UpdateMetaDataCount()
        {
            // The summary entry has a null Node, so counts are not refreshed while it is shown.
            var currentMegaNode = nodes?[nodeIndex].Node;
            if (currentMegaNode == null)
                return;

            var nodeMl = currentMegaNode as MeasurementLocation;
            var pointId = nodeMl != null ? FirstSubNodeId(nodeMl) : currentMegaNode.PointId;

            // The entry is found again by point id, which matches the current entry's own sub-node
            // ids.
            var mega = nodes?.Find(n => n.Node.AllNodeIds.Contains(pointId));
            if (mega != null)
            {
                var metadataCounts = await metaDataService.GetCounts(pointId, routeId);
                mega.PhotoCount = metadataCounts[MetaDataType.Photo];
                mega.AudioCount = metadataCounts[MetaDataType.Audio];
                mega.NoteCount = metadataCounts[MetaDataType.Note];

                view?.SetMetaDataCount(ToMetadataCountString(mega.PhotoCount), ToMetadataCountString(mega.AudioCount), ToMetadataCountString(mega.NoteCount));
            }
        }

        public async Task InitView()
        {
            // Populate runs before any handler is attached, so event handlers never see a null
            // list from this call onward.
            await Populate();

            metadataPayload.OnCountChanged += UpdateMetaDataCount;
            complianceService.OnComplianceChanged += OnComplianceChanged;
            pointsPagePayload.OnAdditionalFilesExistForNode += ShowAdditionalFilesButtonForCurrentNode;

            // Repository notifications for other routes are filtered out. Add and delete both
            // animate the progress change.
            measurementAddedSubscription = measurementRepository
                .OnMeasurementAdded
                .Where(m => m.RouteId == routeId)
                .Subscribe(m =>
                {
                    OnMeasurementChanged(true, true);
                });

            measurementDeletedSubscription = measurementRepository
                .OnMeasurementDeleted
                .Where(m => m.RouteId == routeId)
                .Subscribe(m =>
                {
                    OnMeasurementChanged(false, true);
                });

            // The first progress and continue state is set without animation.
            OnMeasurementChanged(false, false);
            view.SetNodes(nodes);

            if (nodes.Any())
            {
                // Skipped when Populate left an empty list, since indexing would fail.
                ShowNode(nodes[nodeIndex], Direction.None);
            }

            var idPrefix = "Nodes";
            view.SetAutomationIds(
                continueButtonId: $"{idPrefix}.button_continue",
                cameraButtonId: $"{idPrefix}.button_camera",
                audioButtonId: $"{idPrefix}.button_audio",
                noteButtonId: $"{idPrefix}.button_note",
                doneButtonId: $"{idPrefix}.toolbarButton_done");
        }

        public void NextPointTapped()
        {
            // With no further entry, next acts as finish: the payload is cleared and the page
            // closes.
            if (!TryGetNextNodeIndex(out var newIndex))
            {
                pointsPagePayload.Clear();
                view.Close();
                return;
            }

            ShowNode(MoveToNode(newIndex), Direction.Forward);
        }

        public void PreviousPointTapped()
        {
            // At the first entry nothing happens; ShowNode already hides the previous button
            // there.
            if (TryGetPreviousNodeIndex(out var newIndex))
                ShowNode(MoveToNode(newIndex), Direction.Backward);
        }

        MegaNode MoveToNode(int newIndex)
        {
            nodeIndex = newIndex;
            var targetNode = nodes[newIndex];

            // The summary entry has no Node, so the payload keeps pointing at the last real point.
            if (!targetNode.IsSummary)
                pointsPagePayload.GoToPoint(targetNode.Node.PointId, targetNode.Node.AssetId, false);

            return targetNode;
        }

        bool TryGetNextNodeIndex(out int index)
        {
            // A compliant asset jumps to the next asset entry and skips its own points. For
            // example, with [A1, p1, p2, A2, p3] and A1 compliant, next from index 0 gives 3. If
            // no later asset exists, there is no next entry.
            if (nodes[nodeIndex].Node is AssetNode && nodes[nodeIndex].HasCompliance)
            {
                index = nodes.FindIndex(nodeIndex + 1, node => node.Node is AssetNode);
                return index >= 0;
            }

            index = nodeIndex + 1;
            return index < nodes.Count;
        }

        bool TryGetPreviousNodeIndex(out int index)
        {
            // Moving back from an asset lands on the previous asset when that asset is compliant,
            // skipping its points. In [A1, p1, p2, A2], going back from index 3 gives 0 instead of
            // 2.
            if (nodes[nodeIndex].Node is AssetNode)
            {
                var node = nodes.Take(nodeIndex)
                    .LastOrDefault(node => node.Node is AssetNode);

                if (node != null && node.HasCompliance)
                {
                    index = nodes.IndexOf(node);
                    return index >= 0;
                }
            }

            index = nodeIndex - 1;
            return index >= 0;
        }

        string ToMetadataCountString(int count)
        {
            // Zero or negative counts give an empty string so the badge shows nothing; 3 gives
            // "3".
            return count <= 0 ? string.Empty : count.ToString();
        }

        void ShowNode(MegaNode megaNode, Direction moveDirection = Direction.None)
        {
            var multiNode = megaNode.Node;
            var assetName = megaNode.AssetName;

            var photoCount = megaNode.PhotoCount;
            var audioCount = megaNode.AudioCount;
            var notesCount = megaNode.NoteCount;

            // Button visibility is computed from the index that MoveToNode or InitView has already
            // set.
            var hidePrevious = !TryGetPreviousNodeIndex(out var _);
            var hideNext     = !TryGetNextNodeIndex(out var _);

            if (multiNode != null)
                PayloadUtil.SetPayloadByPointType(multiNode);

            view.SetPreviousButtonHidden(hidePrevious);
            view.SetNextButtonHidden(hideNext);
            view.SetNode(megaNode, moveDirection);
            view?.SetMetaDataCount(ToMetadataCountString(photoCount), ToMetadataCountString(audioCount), ToMetadataCountString(notesCount));

            // The summary has no point to measure or annotate, so continue, the metadata bar and
            // more are hidden and the point branches below are skipped.
            if (megaNode.IsSummary)
            {
                view.SetSummaryAssetNameTitle(megaNode.AssetName);
                view.SetShowContinueButton(false);
                view.SetMetadataBarHidden(true);
                view.SetMoreButtonVisible(false);
                return;
            }

            if (multiNode.Node.Type == NodeType.Asset)
            {
                // An asset never needs a measurement, so continue follows whether a next entry
                // exists.
                view.SetShowContinueButton(!hideNext);
                view.SetMoreButtonVisible(true);
                view.SetPointNameLabelHidden(true);
                view.SetMetadataBarHidden(true);
                view.SetPointPageTexts(assetName, null);
            }
            else
            {
                view.SetPointPageTexts(assetName, multiNode.Name);
                view.SetMoreButtonVisible(TrendSupportedNodes.IsTrendSupported(multiNode));
                view.SetPointNameLabelHidden(false);
                view.SetMetadataBarHidden(false);
                // The current entry's node is read when the lambda starts. Continue is set only
                // once the measurement query completes, without blocking ShowNode.
                new Action(async () => view.SetShowContinueButton(await measurementRepository.HasMeasurementForPoint(nodes[nodeIndex].Node, routeId)))();
            }
        }

        public void NotesMetadataButtonTapped()
        {
            // Metadata buttons do nothing until Populate has built the list.
            if (nodes == null)
                return;

            PrepareMetadataPayload(MetaDataType.Note);
            view.ShowMetadataView();
        }

        public void AudioMetadataButtonTapped()
        {
            if (nodes == null)
                return;

            PrepareMetadataPayload(MetaDataType.Audio);
            view.ShowMetadataView();
        }

        public void PhotoMetadataButtonTapped()
        {
            if (nodes == null)
                return;

            PrepareMetadataPayload(MetaDataType.Photo);
            view.ShowMetadataView();
        }

        private void PrepareMetadataPayload(MetaDataType type)
        {
            var multiNode = nodes[nodeIndex].Node;

            var nodeMl = multiNode as MeasurementLocation;
            // Same point-id rule as the counts: a grouped location uses its sub-node with the
            // smallest PointId.
            metadataPayload.PointId = nodeMl != null ? FirstSubNodeId(nodeMl) : multiNode.PointId;
            metadataPayload.RouteId = routeId;
            metadataPayload.Type = type;
        }

        private static string FirstSubNodeId(MeasurementLocation ml) =>
            ml.SubNodes.MinBy(n => n.PointId)?.PointId;

        public async void DoneTapped()
        {
            if (isAdHocRoute) //If this is an ad hoc route, double-check with the user before deleting
            {
                // The confirmation is asked only when the route has stored metadata or
                // measurements. Declining returns before any deletion and keeps the page open.
                if (await metadataRepository.HasMetadata(routeId) || await measurementRepository.HasMeasurements(routeId))
                {
                    var userResponse = await view.ConfirmCloseAndDeleteMeasurements();
                    if (!userResponse)
                        return;
                }

                // Ghost route data is cleared from the hierarchy, alarm-threshold and
                // sensor-settings stores, then this route's sensor settings, measurements and
                // metadata are deleted.
                await hierarchyRepository.DeleteGhostRouteData();
                await CoreIocContainer.Resolve<ISQLiteAlarmThresholdRepository>().DeleteGhostRouteData();
                await sensorSettingsRepository.DeleteGhostRouteData();
                await sensorSettingsRepository.DeleteByRouteId(routeId);
                await measurementRepository.DeleteMeasurements(new RouteId(routeId));
                await metadataRepository.DeleteByRouteId(routeId);
            }

            // Runs for every route type, and for ad-hoc routes only after the deletions finish.
            pointsPagePayload.Clear();
            view.Close();
        }

        public void MoreTapped()
        {
            if (nodes == null)
                return;
            // Asset entries offer asset editing; every other entry, the summary included, offers
            // the trend option.
            if (nodes[nodeIndex].Node is AssetNode)
                ShowMoreAssetOptions();
            else
                ShowMorePointOptions();
        }

        void ShowMoreAssetOptions()
        {
            var options = new List<XString>
            {
                TK.AssetPage.EditAssetTitle
            };
            view.PresentMoreOptions(options, res =>
            {
                // Index 0 is the only option offered, the edit-asset entry. The edit payload is
                // filled from the points payload's asset and route ids before editing begins.
                if (res == 0)
                {
                    CoreIocContainer.Resolve<EditAssetPayload>().PopulateRoute(pointsPagePayload.AssetId, pointsPagePayload.RouteId);
                    view.BeginEditingAsset();
                }
            });
        }

        void ShowMorePointOptions()
        {
            var options = new List<XString>
            {
                TK.Points.ViewTrend
            };
            view.PresentMoreOptions(options, res =>
            {
                if (res == 0)
                {
                    ShowTrend();
                }
            });
        }

        void ShowTrend()
        {
            // The trend is only opened while a network connection is reported; otherwise an error
            // alert is shown.
            if (CoreIocContainer.Resolve<INetwork>().IsConnected)
            {
                // All node ids of the entry are passed, so a grouped location's trend covers each
                // of its sub-nodes.
                var nodeIds = nodes[nodeIndex].Node.AllNodeIds.ToList();
                view.ShowTrend(nodeIds, routeId);
            }
            else
                view.ShowErrorAlert(TK.NoNetworkConnectionTitle, TK.Points.ViewTrendNoNetworkErrorMessage);
        }
    }
}
