/*
 * Drives an asset screen: it reads the asset and route ids from a resolved points payload, then
 * loads compliance state, the asset label and the asset image at the same time while user
 * interaction is off. Compliance change events are handled only between Resume and Pause, and they
 * reload compliance when they concern this asset on this route. Turning the can-collect-data
 * switch on clears existing compliance. Turning it off asks a caller-supplied selector for a
 * category, then fills a compliance payload and tells the view to begin setting compliance.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.ViewHelpers;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.AssetImage.Cache;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Extensions;
using BrilaNor.Core.Models.Enums;

namespace BrilaNor.Core.Presenters
{
    public class AssetPresenter
    {
        readonly ISQLiteHierarchyRepository hierarchyRepository;
        readonly IComplianceService complianceService;
        readonly IAssetImageProvider assetImageProvider;
        readonly IMeasurementService measurementService;
        readonly ILogger logger;

        readonly IAssetView view;
        string routeId;
        string assetId;

        public AssetPresenter(IAssetView view)
        {
            hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
            complianceService = CoreIocContainer.Resolve<IComplianceService>();
            assetImageProvider = CoreIocContainer.Resolve<IAssetImageProvider>();
            measurementService = CoreIocContainer.Resolve<IMeasurementService>();
            logger = CoreIocContainer.Resolve<ILogger>();

            this.view = view;
        }

        /// <summary>
        /// Interaction is turned back on only after all three setup tasks finish; if
        /// SetupCompliance or SetupAssetDetails throws, Task.WhenAll rethrows and the view stays
        /// disabled.
        /// </summary>
        public async Task InitView()
        {
            view.SetUserInteractionEnabled(false);

            var points = CoreIocContainer.Resolve<IPointsPagePayload>();
            // These ids must be set before the setup tasks and the compliance handlers read them.
            assetId = points.AssetId;
            routeId = points.RouteId;
            view.SetAutomationIds("Asset.image_asset");

            await Task.WhenAll(
                SetupCompliance(),
                SetupAssetDetails(),
                SetupAssetImage()
            );
            view.SetUserInteractionEnabled(true);
        }

        public void Pause()
        {
            complianceService.OnComplianceChanged -= OnComplianceChanged;
        }

        /// <summary>
        /// Each Resume adds the handler again, so two Resume calls without a Pause make every
        /// change event run SetupCompliance twice.
        /// </summary>
        public void Resume()
        {
            complianceService.OnComplianceChanged += OnComplianceChanged;
        }

        async Task SetupAssetImage()
        {
            // Only the image load checks for a missing asset id; the other two setup tasks pass
            // the id on as it is.
            if (assetId == null)
                return;

            // Image failures are logged and swallowed, so a missing image cannot fail InitView's
            // WhenAll.
            try
            {
                var data = await assetImageProvider.Get(assetId);
                if (data?.ImageData != null)
                {
                    view.SetAssetImage(data.ImageData);
                }
            }
            catch (Exception e)
            {
                logger.WithParam("assetId", assetId).Error(e, "Could not get Asset image");
            }
        }

        async Task SetupAssetDetails()
        {
            var node = await hierarchyRepository.GetNodeById(assetId, routeId);
            if (node != null)
            {
                view.SetAssetDescription(node.Label);
            }
        }

        async Task SetupCompliance()
        {
            var result = await measurementService.GetComplianceByAssetId(assetId, routeId);

            // A null result counts the same as status "OK": data collection is allowed and no
            // compliance text is shown.
            if (result == null || result.ComplianceStatus == "OK")
            {
                view.SetCanCollectData(true);
                view.HideComplianceDescription();
                return;
            }

            string status = result.ComplianceStatus;
            XString statusText = ComplianceStatus.XStringFromStatus(result.ComplianceStatus);
            // Only NOT_MONITORED gets its own label; any other category is shown with the
            // out-of-service label.
            XString category = ComplianceStatus.GetCategory(status) == ComplianceCategory.NOT_MONITORED ? TK.Compliance.ComplianceNotMonitored : TK.Compliance.ComplianceOutOfService;
            view.SetCanCollectData(false);
            view.SetComplianceDescription(category, statusText);
        }

        /// <summary>
        /// As an async void event handler, an exception from SetupCompliance here cannot be caught
        /// by the code that raised the event.
        /// </summary>
        async void OnComplianceChanged(object sender, ComplianceChangedEventArgs args)
        {
            if (args.AssetIds.Contains(assetId) && args.RouteId == routeId)
            {
                await SetupCompliance();
            }
        }

        /// <summary>
        /// The selector receives the localized labels and a callback that takes the chosen index,
        /// where a negative index means the dialog was cancelled.
        /// </summary>
        public async void OnCanCollectDataChanged(bool value, Action<List<XString>, Action<int>> complianceCategorySelector)
        {
            // Clear Compliance
            if (value && await complianceService.HasCompliance(assetId, routeId))
            {
                await complianceService.ResetCompliance(new List<string>{ assetId }, routeId);
            }
            // Show Compliance dialog for can collect data being false
            else if (!value)
            {
                var complianceActions = new List<ComplianceAction>
                {
                    ComplianceAction.SetNotMonitored,
                    ComplianceAction.SetOutOfService,
                };

                // Labels are built from complianceActions in order, so a chosen index 1 maps back
                // to complianceActions[1], SetOutOfService.
                complianceCategorySelector(
                    ComplianceActionUtils.ToLocalized(complianceActions)
                                         .ToList(),
                    async result =>
                    {
                        // The dialog was cancelled, so restore the Can Collect Data
                        // switch view to it's original state (checked)
                        if (result < 0)
                        {
                            view.SetCanCollectData(true);
                        }
                        else
                        {
                            // Otherwise, the value of the switch will be updated after
                            // the compliance has been applied from the dependency
                            view.SetCanCollectData(true);

                            var node = await hierarchyRepository.GetNodeById(assetId, routeId);
                            // When the node is not found, the asset name passed on is null.
                            var assetName = node?.Name;
                            BeginSetCompliance(complianceActions[result], assetId, assetName);
                        }
                    });
            }
        }

        /// <summary>
        /// The assetId parameter hides the field of the same name, while routeId still comes from
        /// the field; an action other than the two cases leaves the payload untouched and starts
        /// nothing.
        /// </summary>
        void BeginSetCompliance(ComplianceAction action, string assetId, string assetName)
        {
            var payload = CoreIocContainer.Resolve<ISetCompliancePayload>();
            switch (action)
            {
                case ComplianceAction.SetNotMonitored:
                    payload.Set(ComplianceCategory.NOT_MONITORED, assetName, new RouteId(routeId), new[] { assetId });
                    view.BeginSetCompliance();
                    break;
                case ComplianceAction.SetOutOfService:
                    payload.Set(ComplianceCategory.OUT_OF_SERVICE, assetName, new RouteId(routeId), new[] { assetId });
                    view.BeginSetCompliance();
                    break;
            }
        }
    }
}
