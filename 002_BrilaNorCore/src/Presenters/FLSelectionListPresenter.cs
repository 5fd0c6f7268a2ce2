/*
 * Lists the functional locations of one route with their progress and ancestor breadcrumbs, and
 * sends the user on by tap, QR scan or the more menu. LoadFunctionalLocations fetches the route
 * once, marks it not new, and builds view models in the same order as the domain nodes. A tap maps
 * a list position to a view-model id and then back to the domain node. Navigation works by
 * populating payload objects in the container before telling the view to navigate. The last
 * selected location id is kept so that only that entry's progress is refreshed. Upload actions and
 * alerts go through the UploadControl built with this presenter as its IUploadControl.
 */
using System.Collections.Generic;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters
{
    public class FLSelectionListPresenter : IUploadControl
    {
        public string Title { get; init; }
        private readonly IFunctionalLocationsView view;
        private readonly IScanQRPayload scanQRPayload;
        private readonly IPointsPagePayload pointsPagePayload;
        private readonly IRouteHierarchyService routeHierarchyService;
        private readonly UploadControl uploadControl;
        /// <summary>
        /// Menu results are indexes into the actions built in DisplayMoreMenu: 0 is force-complete
        /// and 1 is delete. Negative values such as CANCEL do nothing.
        /// </summary>
        public static int CANCEL = -1;
        private static int COMPLETE_ROUTE = 0;
        private static int DELETE_ROUTE = 1;
        private readonly string routeId;
        /// <summary>
        /// Set in LoadFunctionalLocations. The menu, scan and navigation methods read it, so they
        /// rely on that load having run.
        /// </summary>
        private Route route;

        /// <summary>
        /// Domain nodes and view models come from the same load. A tap finds its node by id, not by
        /// position.
        /// </summary>
        private IEnumerable<NodeWithAncestors> domainFls;
        private List<FunctionalLocationViewModel> functionalLocations;
        private readonly ISQLiteRoutesRepository routesRepository;
        private readonly IRoutesService routesService;
        private string lastSelectedFunctionalLocationId;

        public FLSelectionListPresenter(IFunctionalLocationsView view, string routeId, string routeName) 
        {
            this.view = view;
            this.routeId = routeId;

            Title = routeName;

            routeHierarchyService = CoreIocContainer.Resolve<IRouteHierarchyService>();
            scanQRPayload = CoreIocContainer.Resolve<IScanQRPayload>();
            pointsPagePayload = CoreIocContainer.Resolve<IPointsPagePayload>();
            routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
            routesService = CoreIocContainer.Resolve<IRoutesService>();
            IUploadManager uploadManager = CoreIocContainer.Resolve<IUploadManager>();
            var routesSyncService = CoreIocContainer.Resolve<IRoutesSyncService>();

            uploadControl = new UploadControl(this, uploadManager, routesSyncService);
        }

        public void InitView()
        {
            view.SetAutomationIds("FLSelectionList.button_upload", "FLSelectionList.button_more", "FLSelectionList");
        }

        public void ConnectListeners()
        {
            uploadControl.ConnectListeners();
        }

        public void DisconnectListeners()
        {
            uploadControl.DisconnectListeners();
        }

        public void FunctionalLocationTapped(int position)
        {
            // Positions at or past the end are ignored. A negative position passes this check, and
            // its ArgumentOutOfRangeException is swallowed below.
            if (functionalLocations.Count <= position)
            {
                return;
            }

            try
            {
                // Stored before the lookup so that RefreshLastSelectedFlocProgress can update this
                // entry later.
                lastSelectedFunctionalLocationId = functionalLocations[position].Id;
                var functionalLocation = domainFls.FirstOrDefault(f => f.Node.Id == lastSelectedFunctionalLocationId);
                if (functionalLocation == default)
                {
                    return;
                }

                CoreIocContainer.Resolve<IAssetsAndPointsPayload>()
                    .Populate(functionalLocation.Node.Id, route.Id);

                view.OnNavigateToFunctionalLocation();
            }
            catch (ArgumentOutOfRangeException) { }
        }

        public async Task LoadFunctionalLocations()
        {
            // The route is fetched only on the first load and reused after that.
            route ??= await routesRepository.GetRouteById(new RouteId(routeId));

            route.IsNew = false;
            await routesRepository.SetRouteNotNew(route.Id);

            domainFls = await routeHierarchyService.FunctionalLocations(route.Id);

            functionalLocations = new List<FunctionalLocationViewModel>();
            // Progress is queried once per location, awaiting each query before the next, so the
            // list is built one row at a time.
            foreach (NodeWithAncestors domainFl in domainFls)
            {
                functionalLocations.Add(new FunctionalLocationViewModel
                {
                    Id = domainFl.Node.Id,
                    Name = domainFl.Node.Name,
                    Description = domainFl.Node.Label,
                    Progress = await routesRepository.GetRouteProgress(route.Id, domainFl.Node.Id),
                    Breadcrumbs = GetAncestorBreadcrumbs(domainFl),
                });
            }

            view.OnFunctionalLocationsUpdated(functionalLocations);
            // The sync button shows only when overall route progress is at least 1. For example, a
            // progress of 0.8 hides it.
            view.OnSetSyncButtonVisible(await routesRepository.GetRouteProgress(route.Id) >= 1);
        }

        private static string GetAncestorBreadcrumbs(NodeWithAncestors functionalLocation)
        {
            if (functionalLocation?.Ancestors == null || !functionalLocation.Ancestors.Any())
            {
                return string.Empty;
            }

            // Company ancestors are dropped and the order is reversed; ancestors A, B, Company read
            // "B / A".
            return string.Join(" / ", functionalLocation.Ancestors
                .Where(a => a.Type != NodeType.Company)
                .Select(a => a.Name)
                .Reverse());
        }

        /// <summary>
        /// Refreshes only the last selected location and the sync-button visibility, not the whole
        /// list. Nothing happens if no location was chosen or its id is no longer in the list.
        /// </summary>
        public async void RefreshLastSelectedFlocProgress()
        {
            if (lastSelectedFunctionalLocationId == null)
            {
                return;
            }

            var functionalLocation = functionalLocations.Find(f => f.Id == lastSelectedFunctionalLocationId);
            if (functionalLocation == null)
            {
                return;
            }

            functionalLocation.Progress = await routesRepository.GetRouteProgress(route.Id, lastSelectedFunctionalLocationId);
            view.OnUpdateFunctionalLocation(functionalLocation);
            view.OnSetSyncButtonVisible(await routesRepository.GetRouteProgress(route.Id) >= 1);
        }

        public async void PerformUpload()
        {
            // Navigates back only when the upload handler returns true.
            if (await OnUploadClicked?.Invoke())
            {
                view.OnNavigateBack();
            }
        }

        public async Task DisplayMoreMenu(Func<XString[], Task<int>> routeActionSelector)
        {
            List<XString> routeActions = new()
            {
                TK.Routes.ForceCompleteRouteTitle
            };

            // Delete is offered only for locally created routes, so option 1 can come back only
            // when it was listed.
            if (route.IsLocallyCreated)
            {
                routeActions.Add(TK.Routes.DeleteRouteTitle);
            }

            int option = await routeActionSelector(routeActions.ToArray());

            if (option >= COMPLETE_ROUTE)
            {
                if (option == DELETE_ROUTE)
                {
                    // Deletion needs a confirmed alert. Cancelling leaves the route and the page
                    // unchanged.
                    if (await view.OnDisplayCancellableAlert(TK.Routes.DeleteRouteTitle, TK.Routes.DeleteRouteConfirmationWithArg(route.Name), TK.Routes.DeleteRouteTitle))
                    {
                        await routesService.DeleteLocalRoute(route.Id);
                        view.OnNavigateBack();
                    }
                }
                else
                {
                    if (!await view.OnDisplayCancellableAlert(TK.Routes.ForceCompleteRouteTitle, TK.Routes.CompleteRouteConfirmation, TK.Routes.CompleteRoute))
                        return;
                    await routesService.ForceCompleteRoute(route.Id);
                    // The cached route is marked as well, so it matches the stored state without a
                    // reload.
                    route.IsForceCompleted = true;

                    view.DidForceComplete(route.Id);

                    view.OnNavigateBack();
                }
            }
        }

        public async void ScanAssetQRCodeTapped()
        {
            if (!CameraUtils.CheckCameraAvailable(view) || !await PermissionUtils.CheckAndRequestPermission(new CameraPermission(view)))
            {
                return;
            }

            // The scan payload holds the callback. The weak reference keeps that callback from
            // keeping this presenter alive, and a result that arrives after the presenter is
            // collected is dropped.
            WeakReference<FLSelectionListPresenter> weakPresenter = new(this);
            scanQRPayload.StartFindingAsset((node) =>
            {
                weakPresenter.TryGetTarget(out FLSelectionListPresenter targetPresenter);
                targetPresenter?.GoToAssetWithQRCode(node);
            }, route.Id);
            view.BeginScanningQRCode();
        }

        public void GoToAssetWithQRCode(INode node)
        {
            // A null node means the scanned code matched no asset in this route.
            if (node == null)
            {
                view.OnDisplayError(TK.FunctionalLocations.AssetNotFound, TK.FunctionalLocations.QRCodeNotLinkedMessage);
                return;
            }

            GoToAsset(node);
        }

        public void GoToAsset(INode asset)
        {
            // Both payloads get the asset's parent location and the route. The last selected id
            // becomes that parent, so its progress is the one refreshed later.
            pointsPagePayload.Populate(asset.ParentId, route.Id);
            pointsPagePayload.GoToAsset(asset.Id);
            lastSelectedFunctionalLocationId = asset.ParentId;

            CoreIocContainer.Resolve<IAssetsAndPointsPayload>().Populate(asset.ParentId, route.Id);
            view.NavigateToAsset();
        }
        /// <summary>
        /// Assigned from outside this class; PerformUpload awaits it and uses its result to decide
        /// whether to leave the page.
        /// </summary>
        public Func<Task<bool>> OnUploadClicked { get; set; }
        /// <summary>
        /// The OnUploadAlert methods are the IUploadControl callbacks. Each one maps a single
        /// failed upload precondition to an error dialog.
        /// </summary>
        public void OnUploadAlertNoInternet()
        {
            view.OnDisplayError(TK.NoNetworkConnectionTitle, TK.Upload.MustHaveInternetAccessToSync);
        }

        public void OnUploadAlertNotLoggedIn()
        {
            view.OnDisplayError(TK.LoginExpiredTitle, TK.LoginExpiredMessage);
        }

        public void OnUploadAlertRoutesSyncing()
        {
            view.OnDisplayError(TK.Upload.WaitUntilRoutesDownloadCompletedTitle, TK.Upload.WaitUntilRoutesDownloadCompletedMessage);
        }

        public void OnUploadAlertNothingToSync()
        {
            view.OnDisplayError(TK.Upload.NothingToSyncTitle, TK.Upload.NothingToSyncMessage);
        }
    }
}
