/*
 * Drives the route list screen. It loads the routes for the selected tab, filters them by
 * completion, sorts them and wraps each in a RouteViewModel for the view. It also owns the
 * download and upload child presenters and disables the list while a transfer runs. The expected
 * order is construct, InitView, ConnectListeners, Populate, and later DisconnectListeners. The
 * routes list, SelectedTab and the cached filter and migration flags are shared state that every
 * reload reads and rewrites.
 */
using Foundation;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters;

public class
    RouteListPresenter : IPresenterLifecycleAsync, IBannerMessageListener
{
    /// <summary>
    /// Settings key for the hierarchy download hint. True means no hint is needed. False or absent
    /// makes Populate show a warning banner. A completed Download sets it to true.
    /// </summary>
    private const string HierarchyV2DownloadHintDialogSettingKey = "HierarchyV2DownloadHintDialog";

    private readonly IRoutesService routesService;
    private readonly IRoutesSyncService routesSyncService;
    private readonly IRoutesView view;
    private readonly ISQLiteRouteTemplatesRepository routeTemplatesRepository;
    private readonly IFilterStorageService filterStorageService;
    private readonly INetwork network;
    private readonly IUserSettings userSettings;
    private readonly RoutesUploadDownloadState routesUploadDownloadState;
    private readonly ISQLiteRoutesRepository routesRepository;
    private readonly IUploadManager uploadManager;

    private readonly IBannerMessageService bannerMessageService;
    private readonly IMainAppStart mainAppStart;

    private readonly ILogger logger;

    // List to track all routes.
    private List<RouteViewModel> routes = new List<RouteViewModel>();
    private readonly ScrollToRoutePayload scrollToRoutePayload;
    public SelectedTab SelectedTab;
    /// <summary>
    /// Cached in Populate only, so LoadRoutesAndPresent reuses the last value and filter status
    /// refreshes only when Populate runs again.
    /// </summary>
    private bool isAnyFilterItemSelected;
    /// <summary>
    /// Set once in InitView from a marker file. While true, every LoadRoutesAndPresent shows the
    /// migration-failed alert again.
    /// </summary>
    private bool dbMigrationFailed;

    private DownloadRoutesPresenter DownloadRoutesPresenter { get; }
    private UploadControl UploadControl { get; }
    private UploadPresenter UploadPresenter { get; }
    /// <summary>
    /// One-shot flag: the next LoadRoutesAndPresent switches to the Completed tab and then resets
    /// it to false.
    /// </summary>
    public bool IsForceCompleted { get; set; }


    /// <summary>
    /// Resolves all services from the container and registers as a banner listener right away.
    /// Event handlers are attached only later, in ConnectListeners. The three child objects share
    /// this presenter's uploadManager and routesSyncService, so they all see the same transfer
    /// state.
    /// </summary>
    public RouteListPresenter(IRoutesView view,
        IDownloadRoutesView downloadRoutesView,
        IUploadControl uploadControlView,
        IUploadView uploadView)
    {
        this.view = view;
        routesService = CoreIocContainer.Resolve<IRoutesService>();
        routesSyncService = CoreIocContainer.Resolve<IRoutesSyncService>();
        routeTemplatesRepository = CoreIocContainer.Resolve<ISQLiteRouteTemplatesRepository>();
        filterStorageService = CoreIocContainer.Resolve<IFilterStorageService>();
        network = CoreIocContainer.Resolve<INetwork>();
        userSettings = CoreIocContainer.Resolve<IUserSettings>();
        routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
        uploadManager = CoreIocContainer.Resolve<IUploadManager>();
        scrollToRoutePayload = CoreIocContainer.Resolve<ScrollToRoutePayload>();
        bannerMessageService = CoreIocContainer.Resolve<IBannerMessageService>();
        bannerMessageService.AddListener(this);
        mainAppStart = CoreIocContainer.Resolve<IMainAppStart>();

        logger = CoreIocContainer.Resolve<ILogger>();

        DownloadRoutesPresenter = new DownloadRoutesPresenter(downloadRoutesView);
        UploadControl = new UploadControl(uploadControlView, uploadManager, routesSyncService);
        UploadPresenter = new UploadPresenter(uploadView, uploadManager, routesSyncService);
        routesUploadDownloadState = new RoutesUploadDownloadState(routesSyncService, uploadManager);
    }

    /// <summary>
    /// async void because it is an event handler; the UI sync and the route reload both run on the
    /// main thread.
    /// </summary>
    private async void OnUploadFinished()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            DownloadRoutesPresenter.SyncUI();
            await LoadRoutesAndPresent();
        });
    }

    /// <summary>
    /// Interaction stays off while routes load. Afterwards it follows mainAppStart.IsEnabled rather
    /// than always turning back on. The scroll happens after loading because ScrollToRoute searches
    /// the freshly loaded routes list.
    /// </summary>
    public async Task<bool> Populate()
    {
        view.OnSetUserInteractionEnabled(false);
        await LoadRoutesAndPresent();

        if (scrollToRoutePayload.TryGetNextRouteId(out var scrollToRouteId))
        {
            ScrollToRoute(scrollToRouteId);
        }

        isAnyFilterItemSelected = await filterStorageService.IsAnyItemSelected();
        view.OnUpdateFilterStatus(!isAnyFilterItemSelected);
        view.OnSetUserInteractionEnabled(mainAppStart.IsEnabled);

        if (AppFeatureFlags.IsLaunchPerfWatchEnabled)
        {
            PerfWatch.Launch.Stop();
            await Task.Delay(500); // let it breathe
            bannerMessageService.ShowBanner(new BannerMessage("PerfWatch",
                XString.Literal((PerfWatch.Launch.TotalElapsed())),
                BannerType.Info));
        }

        // A freshly created database marks the hint as handled, so new installs never get the
        // hierarchy banner.
        if (Utils.IsDatabase.New)
        {
            await userSettings.SetBool(HierarchyV2DownloadHintDialogSettingKey, true);
        }

        if (!await userSettings.GetBool(HierarchyV2DownloadHintDialogSettingKey, false))
        {
            bannerMessageService.ShowBanner(new BannerMessage("HierarchyV2Update",
                TK.HierarchyV2UpdateDialogMessage,
                BannerType.Warning));
            // Only hides the rewalk button until the next LoadRoutesAndPresent, which sets its
            // visibility again.
            view.OnSetRewalkRouteButtonVisible(false);
        }

        return true;
    }

    public void InitView()
    {
        view.SetAutomationId("routeList.button_filter",
            "routeList.text_empty_view",
            "routeList.button_rewalk_route",
            "routeList.button_download",
            "routeList.button_upload",
            "routeList.tab_ongoing",
            "routeList.tab_completed");

        // Only the presence of this marker file in the local application data folder matters; its
        // contents are not read.
        if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DB_MIGRATION_FAILED")))
        {
            dbMigrationFailed = true;
        }

        // Shows a banner that was raised before this screen existed, since the listener callbacks
        // only report later changes.
        var message = bannerMessageService.GetCurrentMessage();
        if (message != null)
        {
            view.ShowBanner(message);
        }

        UploadPresenter.SyncUI();
        DownloadRoutesPresenter.SyncUI();
    }

    public void ConnectListeners()
    {
        DownloadRoutesPresenter.ConnectListeners();
        UploadPresenter.ConnectListeners();
        UploadControl.ConnectListeners();
        // Each handler added here must be removed in DisconnectListeners. C# events accept
        // duplicates, so calling ConnectListeners twice would run every handler twice.
        uploadManager.OnUploadFinished += OnUploadFinished;
        // While a transfer is in progress, every route is disabled and the rewalk button is
        // hidden.
        routesUploadDownloadState.OnStateChanged += SetIsDisabledForAllRoutesAndPresent;
        mainAppStart.OnEnabled += OnMainAppEnabled;
    }

    public void DisconnectListeners()
    {
        DownloadRoutesPresenter.DisconnectListeners();
        UploadPresenter.DisconnectListeners();
        UploadControl.DisconnectListeners();
        uploadManager.OnUploadFinished -= OnUploadFinished;
        routesUploadDownloadState.OnStateChanged -= SetIsDisabledForAllRoutesAndPresent;
        mainAppStart.OnEnabled -= OnMainAppEnabled;
    }

    private void OnMainAppEnabled(bool enabled)
    {
        view.OnSetUserInteractionEnabled(enabled);
    }

    private async Task<bool> HasLocalTemplates(string companyId)
    {
        return await routeTemplatesRepository.HasRewalkableRouteTemplatesFiltered(companyId)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Passing nulls clears the empty state. With no routes, the header and text are picked by tab:
    /// Ongoing texts for Ongoing, Completed texts for any other tab.
    /// </summary>
    private void UpdateEmptyState()
    {
        if (routes.Count > 0)
        {
            view.OnUpdateEmptyState(null, null);
            return;
        }

        (XString header, XString text) = SelectedTab == SelectedTab.Ongoing
            ? (TK.Routes.EmptyStateOngoingHeader, TK.Routes.EmptyStateOngoingText)
            : (TK.Routes.EmptyStateCompletedHeader, TK.Routes.EmptyStateCompletedText);

        view.OnUpdateEmptyState(header, text);
    }

    /// <summary>
    /// Clears the list first, so the previous tab's routes are not shown while the new tab loads.
    /// </summary>
    public async Task SwitchToTab(SelectedTab selectedTab)
    {
        SelectedTab = selectedTab;
        view.OnUpdateAllRoutes(new List<RouteViewModel>());
        await LoadRoutesAndPresent()
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Ignored while an upload or download is in progress.
    /// </summary>
    public void RewalkRoute()
    {
        if (routesUploadDownloadState.InProgress)
        {
            return;
        }

        view.OnRewalkRoute();
    }

    /// <summary>
    /// Changes the existing view models in place and then resends the whole list, so rows built
    /// earlier pick up the new state.
    /// </summary>
    private void SetIsDisabledForAllRoutesAndPresent(bool isDisabled)
    {
        foreach (var route in routes)
        {
            route.Disabled = isDisabled;
        }

        view.OnUpdateAllRoutes(routes);

        view.OnSetRewalkRouteButtonVisible(!isDisabled);
    }

    /// <summary>
    /// Runs on every refresh. The force-completed switch comes first, so that the tab, the button
    /// visibility and the route query all use the final tab. Without a selected company, an empty
    /// list is shown instead of querying.
    /// </summary>
    private async Task LoadRoutesAndPresent()
    {
        if (dbMigrationFailed)
        {
            view.OnShowAlert(TK.Routes.DbMigrationFailedTitle, TK.Routes.DbMigrationFailedMessage);
        }

        if (IsForceCompleted)
        {
            SelectedTab = SelectedTab.Completed;
            IsForceCompleted = false;
        }

        view.OnSetDownloadAndUploadButtonsVisible(SelectedTab == SelectedTab.Ongoing);
        view.OnUpdateSelectedTab(SelectedTab);

        if (SelectedTab == SelectedTab.Completed)
        {
            view.OnSetRewalkRouteButtonVisible(false);
        }

        var companyId = await userSettings.GetSelectedCompanyId();

        if (companyId != null)
        {
            routes = await GetRoutes();
        }
        else
        {
            routes = new List<RouteViewModel>();
        }

        // Because of &&, templates are queried only on the Ongoing tab; the Completed tab always
        // hides the button.
        view.OnSetRewalkRouteButtonVisible(SelectedTab == SelectedTab.Ongoing &&
                                           await HasLocalTemplates(companyId));

        view.OnUpdateAllRoutes(routes);

        view.OnUpdateFilterStatus(!isAnyFilterItemSelected);

        UpdateEmptyState();
    }

    /// <summary>
    /// Takes the routes that pass the stored filter and keeps those whose completion matches the
    /// tab. It sorts them by due date, then by name; for example, C due 50, A due 100 and B due 100
    /// come out as C, A, B. Each new row starts disabled if a transfer is running.
    /// </summary>
    private async Task<List<RouteViewModel>> GetRoutes()
    {
        bool isCompleted = SelectedTab == SelectedTab.Completed;
        return (await routesRepository.GetRoutesFromFilter()
                .ConfigureAwait(continueOnCapturedContext: false))
            .Where(route => route.IsCompleted == isCompleted)
            .OrderBy(route => route.DueDate)
            .ThenBy(route => route.Name)
            .Select(route => new RouteViewModel(route) { Disabled = routesUploadDownloadState.InProgress })
            .ToList();
    }

    /// <summary>
    /// Only enabled rows for locally created routes can be deleted, and only after confirmation.
    /// RouteViewModel does not override Equals, so Remove matches by reference: vm must be the
    /// instance taken from this list. The list and view change only if the service reports success.
    /// </summary>
    public async Task DeleteRoute(RouteViewModel vm)
    {
        if (vm.Disabled) return;

        if (!vm.IsLocallyCreated) return;

        var title = TK.Routes.DeleteRouteTitle;
        var message = TK.Routes.DeleteRouteConfirmationWithArg(vm.Name);

        if (await view.OnDeleteRouteConfirmation(title, message))
        {
            if (await routesService.DeleteLocalRoute(vm.Id))
            {
                routes.Remove(vm);
                view.OnDeleteRoute(vm);
                UpdateEmptyState();
            }
        }
    }

    /// <summary>
    /// Returns false for completed or disabled rows, rows missing from the current list, and routes
    /// no longer in the repository (that last case is logged). On success, the route id is recorded
    /// for crash diagnostics.
    /// </summary>
    public async Task<bool> ShowFunctionalLocations(RouteViewModel vm)
    {
        if (vm.IsCompleted)
        {
            return false;
        }

        if (vm.Disabled)
        {
            return false;
        }

        var routeViewModel = routes.FirstOrDefault(r => r.Id == vm.Id);
        if (routeViewModel == null)
        {
            return false;
        }

        var route = await routesRepository.GetRouteById(new RouteId(vm.Id));

        if (route == null)
        {
            logger.WithParam("routeId", vm.Id).Warn("Route selected but does not exist in repo");
            return false;
        }

        view.OnShowFunctionalLocations(route);
        CrashDebugInfo.AddOrUpdate("lastRouteInstanceId", vm.Id);

        return true;
    }

    /// <summary>
    /// Needs a network connection and an unexpired refresh token; otherwise it shows an alert and
    /// stops. Progress callbacks are posted to the main thread without waiting. Once
    /// PerformDownload returns, the hint is marked done, its banner is removed and the list
    /// reloads.
    /// </summary>
    public async Task Download()
    {
        if (!network.IsConnected)
        {
            view.OnShowAlert(TK.NoNetworkConnectionTitle, TK.Routes.NoNetworkRoutesDescription);
            return;
        }

        var session = CoreIocContainer.Resolve<ISessionUserService>();
        if (await session.HasActiveUserRefreshTokenExpired())
        {
            view.OnShowAlert(TK.LoginExpiredTitle, TK.LoginExpiredMessage);
            return;
        }

        await routesSyncService.PerformDownload(item =>
            {
                MainThread.BeginInvokeOnMainThread(() => DownloadRoutesPresenter.HandleProgress(item));
            },
            DownloadRoutesPresenter.HandleSyncErrors);
        await userSettings.SetBool(HierarchyV2DownloadHintDialogSettingKey, true);
        bannerMessageService.RemoveMessage("HierarchyV2Update");
        await LoadRoutesAndPresent();
    }

    /// <summary>
    /// Does nothing if the id is not in the current tab's routes.
    /// </summary>
    private void ScrollToRoute(string routeId)
    {
        var route = routes.Find(x => x.Id == routeId);
        if (route != null)
        {
            view.OnScrollToRoute(route);
        }
    }

    /// <summary>
    /// Banner listener callbacks simply forward to the view.
    /// </summary>
    public void OnShowBanner(BannerMessage message)
    {
        view.ShowBanner(message);
    }

    public void OnHideBanner()
    {
        view.HideBanner();
    }
}
