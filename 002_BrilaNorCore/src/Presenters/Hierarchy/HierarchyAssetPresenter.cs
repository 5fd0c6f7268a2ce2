/*
 * Shows the detail page for one asset and, on request, turns that asset into a new ad hoc route
 * for measuring. Populate loads the asset, its functional location, measurement locations and
 * points from the ad hoc hierarchy repository, pushes name, description and row sections to the
 * view, then tries to load the asset image. It keeps the asset's points in nodes.
 * OnCollectDataButtonTapped relies on them: SetupRoute writes a route record, a hierarchy, alarm
 * thresholds, sensor settings and ordered point ids, and then the view navigates to the first
 * point. Populate therefore has to finish before a collect tap is handled.
 */
using Foundation;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Services.AssetImage.Cache;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class HierarchyAssetPresenter : IPresenterLifecycleAsync
    {
        /// <summary>
        /// SetupRoute stores every new ad hoc route's template, hierarchy, alarm thresholds and
        /// sensor settings under this one fixed id, so each route is written to the same key as the
        /// one before it.
        /// </summary>
        public const string AdHocRouteTemplateId = "AdHocRouteTemplateId";

        private readonly string assetId;
        private readonly IHierarchyAssetView view;
        private readonly ISQLiteAdHocRouteHierarchyRepository repository;
        private readonly ISQLiteRoutesRepository routesRepository;
        private readonly ISQLiteHierarchyRepository hierarchyRepository;
        private readonly IPointsPagePayload pointsPagePayload;
        private readonly ISQLiteAlarmThresholdRepository alarmThresholdRepository;
        private readonly ISQLiteSensorSettingsRepository sensorSettingsRepository;
        private readonly IAssetImageProvider assetImageProvider;

        /// <summary>
        /// Points of the asset. Populate fills this and SetupRoute reuses it, so it stays null
        /// until Populate has run.
        /// </summary>
        private IEnumerable<AdHocRoutePoint> nodes;
        private List<AssetDetailsSectionViewModel> Sections { get; set; } = new List<AssetDetailsSectionViewModel>();
        private readonly ISQLiteRoutePointRepository routePointRepository;
        private readonly IMeasurementSessionService measurementSessionService;
        private readonly ILogger logger;

        public HierarchyAssetPresenter(IHierarchyAssetView view)
        {
            this.view = view;

            repository = CoreIocContainer.Resolve<ISQLiteAdHocRouteHierarchyRepository>();
            // The asset id is read only once, here. The payload must already be filled, as
            // HierarchyAssetsPresenter.AssetTapped does, before this presenter is constructed.
            assetId = CoreIocContainer.Resolve<IHierarchyAssetPayload>().AssetId;
            routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
            hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
            pointsPagePayload = CoreIocContainer.Resolve<IPointsPagePayload>();
            alarmThresholdRepository = CoreIocContainer.Resolve<ISQLiteAlarmThresholdRepository>();
            sensorSettingsRepository = CoreIocContainer.Resolve<ISQLiteSensorSettingsRepository>();
            assetImageProvider = CoreIocContainer.Resolve<IAssetImageProvider>();
            routePointRepository = CoreIocContainer.Resolve<ISQLiteRoutePointRepository>();
            measurementSessionService = CoreIocContainer.Resolve<IMeasurementSessionService>();
            logger = CoreIocContainer.Resolve<ILogger>();
        }

        public void ConnectListeners()
        {
        }

        public void DisconnectListeners()
        {
        }

        public void InitView()
        {
        }

        public async Task<bool> Populate()
        {
            AdHocRouteAsset asset = await repository.GetAsset(assetId);
            // The asset's ParentId is treated as the id of its functional location, which supplies
            // the functional location row's value.
            FunctionalLocation fl = await repository.GetFunctionalLocation(asset.ParentId);

            var measurementLocations = await repository.GetMeasurementLocations(assetId);
            // Counts ad hoc routes for the asset together with all its measurement location ids.
            // The result is shown as the value of the collected-data row.
            var numberOfRoutes = await routesRepository.GetNumberOfAdHocRoutes(assetId, measurementLocations.Select(ml => ml.Id));
            // Materialised with ToList so SetupRoute can enumerate the same points several times
            // without querying the repository again.
            this.nodes = (await repository.GetPointsForAsset(assetId)).ToList();
            // Collecting is enabled only when the asset has at least one point.
            view.SetCollectionEnabled(!nodes.IsNullOrEmpty());
            view.SetAssetName(asset.Label);
            view.SetAssetDescription(asset.Description);
            view.SetAutomationIds("hierarchyAsset.text_asset_name", "hierarchyAsset.text_no_point", "Asset.image_asset");
            // Add top section for asset information
            Sections = new List<AssetDetailsSectionViewModel>();
            Sections.Add(new AssetDetailsSectionViewModel
            {
                Title = TK.Assets.AssetInformation,
                RowViewModels = new List<AssetDetailsRowViewModel>
                {
                    new AssetDetailsRowViewModel
                    {
                        Title = TK.Assets.FunctionalLocation,
                        Value = fl.Name.Literal(),
                        AccessibilityId = "hierarchyAsset.row_functional_location"
                    },
                    new AssetDetailsRowViewModel
                    {
                        Title = TK.Assets.Criticality,
                        Value = asset.Criticality?.ToXString(),
                        AccessibilityId = "hierarchyAsset.row_criticality"
                    }
                }
            });

            // If there are any points, add a section for collected data
            if (!nodes.IsNullOrEmpty())
            {
                // Inserted at index 0 so this untitled section appears above the asset information
                // section. It is added only when points exist.
                Sections.Insert(0, new AssetDetailsSectionViewModel
                {
                    Title = string.Empty.Literal(),
                    RowViewModels = new List<AssetDetailsRowViewModel>
                    {
                        new AssetDetailsRowViewModel
                        {
                            Title = TK.Assets.CollectedData,
                            Value = numberOfRoutes.ToString().Literal(),
                            AccessibilityId = "hierarchyAsset.row_collected_data",
                            IsClickable = true
                        },
                    }
                });
            }

            // The sections are handed over before the image is requested, so a slow or failing
            // image does not hold back the details.
            view.SetSection(Sections);

            // An image failure is logged with the asset id and swallowed, and Populate still
            // returns true.
            try
            {
                var assetImage = await assetImageProvider.Get(assetId);
                view.SetAssetImage(assetImage);
            }
            catch (Exception e)
            {
                logger.WithParam("assetId", assetId)
                    .Error(e, "Could not get Asset image");
            }

            return true;
        }

        public async void OnCollectDataButtonTapped()
        {
            // Create ad hoc route
            var adHocRouteId = Guid.NewGuid().ToString();
            // SetupRoute returns the asset's functional location id, which becomes the functional
            // location in the points page payload.
            var flocId = await SetupRoute(adHocRouteId);

            // Go to first measurement point
            var routePointIds = await routePointRepository.GetRoutePointIds(adHocRouteId);
            pointsPagePayload.Populate(flocId, adHocRouteId);
            // Opens the first id in stored order. Because SetupRoute orders the ids by Position,
            // this is the point with the lowest Position.
            pointsPagePayload.GoToPoint(routePointIds.First(), assetId, true);
            // Resets DidShowDeviceNotConnectedAlert before the new measurement run starts.
            measurementSessionService.DidShowDeviceNotConnectedAlert = false;

            view.NavigateToMeasurementView();
        }

        private async Task<string> SetupRoute(string adHocRouteId)
        {
            // The route record is written first, with a fixed name, the shared template id and a
            // creation time in Unix milliseconds.
            await routesRepository.AddOrUpdate(new Route
            {
                Id = adHocRouteId,
                Name = $"adhoc route",
                TemplateId = AdHocRouteTemplateId,
                IsAdHoc = true,
                Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            });

            // The asset, its functional location and its measurement locations are loaded again
            // here, not reused from Populate. Only the points come from the cached nodes.
            var asset = await repository.GetAsset(assetId);
            var fl = await repository.GetFunctionalLocation(asset.ParentId);
            var measurementLocations = (await repository.GetMeasurementLocations(assetId)).ToList();
            // Describes the hierarchy as delegates that each fill in one INode: one per point, one
            // per measurement location, one for the functional location and one for the asset.
            // Every point and measurement location node gets fl.Id as its FunctionalLocationId.
            var hierarchyNodes = nodes.Select(node => CopyPointNode(node, fl.Id))
                .Union(measurementLocations
                    .Select(ml => CopyMeasurementLocationNode(ml, fl.Id)))
                .Union(new[]
                {
                    new Action<INode>(floc =>
                    {
                        floc.Id = asset.ParentId;
                        floc.Type = NodeType.FunctionalLocation;
                    }),
                    new Action<INode>(assetNode =>
                    {
                        assetNode.Id = asset.Id;
                        assetNode.Name = asset.Label;
                        assetNode.ParentId = asset.ParentId;
                        assetNode.FunctionalLocationId = asset.ParentId;
                        assetNode.Type = NodeType.Asset;
                    })
                });
            // Sensor settings are taken only from points that have a Configuration, and each is
            // tagged with the shared template id.
            var sensorSettings = nodes.Where(node => node.Configuration != null)
                .Select(node => SQLiteSensorSettings.FromBusinessObject(node.Configuration, AdHocRouteTemplateId));
            // Likewise, only points that carry an AlarmThreshold contribute one.
            var alarmThresholds = nodes.Where(node => node.AlarmThreshold != null).Select(node => node.AlarmThreshold);

            await hierarchyRepository.ReplaceRouteHierarchy(AdHocRouteTemplateId, hierarchyNodes);
            await alarmThresholdRepository.BulkInsert(alarmThresholds, AdHocRouteTemplateId, true);
            await sensorSettingsRepository.InsertOrReplace(sensorSettings, AdHocRouteTemplateId, true);
            // The point ids are saved in ascending Position order. For example, ids A, B and C
            // with positions 3, 1 and 2 are stored as B, C, A.
            await routePointRepository.SetRoutePointIds(adHocRouteId, nodes.OrderBy(n => n.Position).Select(node => node.Id));

            return fl.Id;
        }

        /// <summary>
        /// Returns a closure that copies the point into a node and then overrides its
        /// FunctionalLocationId with flocId.
        /// </summary>
        private static Action<INode> CopyPointNode(AdHocRoutePoint from, string flocId) => to =>
        {
            NodeConverter.CopyPointNode(from, to);
            to.FunctionalLocationId = flocId;
        };

        private static Action<INode> CopyMeasurementLocationNode(AdHocRouteMeasurementLocation from, string flocId) => to =>
        {
            NodeConverter.CopyMeasurementLocationNode(from, to);
            to.FunctionalLocationId = flocId;
        };

        /// <summary>
        /// Passes the collected-data row selection straight to the view.
        /// </summary>
        public void OnSelectedViewCollectedDataRow()
        {
            view.ViewCollectedData();
        }
    }
}
