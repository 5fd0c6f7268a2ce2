/*
 * Drives a screen that lists the functional locations of the selected plant, keeping only those
 * with at least one asset, alongside the plant's download state, last-download time and the ad hoc
 * upload status. Populate reads the selected company and plant, rebuilds the shared flcs list
 * through LoadFlc and sets plantSelected, which UpdateEmptyState and the update-plant option both
 * depend on. Downloader, upload and app-start events reach the view only between ConnectListeners
 * and DisconnectListeners, and a finished download reloads the list the way Populate does.
 * UpdatePlant re-downloads the selected plant after a network and ping check.
 */
using Foundation;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using Microsoft.Maui.ApplicationModel;

namespace BrilaNor.Core.Presenters.Hierarchy;

public class HierarchyFunctionalLocationsPresenter : IPresenterLifecycleAsync, IBannerMessageListener
{
    private readonly IHierarchyFunctionalLocationsView view;
    private readonly IAssetsDownloader plantDownloader;
    private readonly ISQLiteAdHocRouteHierarchyRepository assetsHierarchyRepository;
    private readonly IUserSettings userSettings;
    private readonly IAdHocRouteUploadService uploadService;
    private readonly ISQLiteRoutesRepository routesRepository;
    private readonly ISQLiteHierarchyAccessRepository hierarchyAccessRepository;
    private readonly IBannerMessageService bannerMessageService;
    private readonly IMainAppStart mainAppStart;
    private readonly INetwork network;
    private readonly ILogger logger;
    private readonly Api.Ping.IPingApi pingApi;

    /// <summary>
    /// True only when a plant is selected and the user still has hierarchy access to it; set by
    /// Populate and read by UpdateEmptyState to choose between the select-plant instruction and the
    /// no-assets message.
    /// </summary>
    private bool plantSelected;
    /// <summary>
    /// LoadFlc replaces this list as a whole on each call; it starts empty so SetFlcs and
    /// UpdateEmptyState work before any load.
    /// </summary>
    private List<HierarchyFlcViewModel> flcs = new List<HierarchyFlcViewModel>();

    public HierarchyFunctionalLocationsPresenter(IHierarchyFunctionalLocationsView view)
    {
        this.view = view;

        plantDownloader = CoreIocContainer.Resolve<IAssetsDownloader>();
        assetsHierarchyRepository = CoreIocContainer.Resolve<ISQLiteAdHocRouteHierarchyRepository>();
        userSettings = CoreIocContainer.Resolve<IUserSettings>();
        uploadService = CoreIocContainer.Resolve<IAdHocRouteUploadService>();
        routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
        hierarchyAccessRepository = CoreIocContainer.Resolve<ISQLiteHierarchyAccessRepository>();
        bannerMessageService = CoreIocContainer.Resolve<IBannerMessageService>();
        // Registered at construction rather than in ConnectListeners, so OnShowBanner and
        // OnHideBanner are called independently of the connect and disconnect pair.
        bannerMessageService.AddListener(this);
        mainAppStart = CoreIocContainer.Resolve<IMainAppStart>();
        network = CoreIocContainer.Resolve<INetwork>();
        logger = CoreIocContainer.Resolve<ILogger>();
        pingApi = CoreIocContainer.Resolve<Api.Ping.IPingApi>();
    }

    /// <summary>
    /// The view is updated through MainThread.BeginInvokeOnMainThread because the upload event may
    /// be raised off the UI thread; an in-progress status shows its progress value, and any other
    /// status hides the bar.
    /// </summary>
    private void OnUploadProgress(AdHocRouteUploadStatus uploading)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (uploading.InProgress)
            {
                view.ShowUploadProgress(uploading.Progress);
            }
            else
            {
                view.HideUploadProgress();
            }
        });
    }

    public async Task<bool> Populate()
    {
        // Sets the current app-start state; later changes arrive through OnMainAppEnabled once
        // listeners are connected.
        view.SetUserInteractionEnabled(mainAppStart.IsEnabled);
        var companyId = await userSettings.GetSelectedCompanyId();
        var selectedPlant = await assetsHierarchyRepository.GetSelectedPlant(companyId);
        // Must run before SetFlcs because it replaces flcs; it yields an empty list when no plant
        // is selected or access was lost.
        await LoadFlc(selectedPlant);
        view.SetFlcs(flcs);

        if (selectedPlant is {} selectedPlantValue)
        {
            // A plant that has never been downloaded has no AssetsLastDownloaded, so "-" is shown
            // instead of a date.
            view.SetPlantUpdatedAtText(TK.Assets.AssetsPlantDetailsLastUpdatedTitle,
                (selectedPlantValue.AssetsLastDownloaded.HasValue
                    ? DateTimeUtils.ToBrilaNorDateFormat(selectedPlantValue.AssetsLastDownloaded.Value)
                    : null) ?? "-");

            // handle case when user lost hierarchy access for selected plant
            if (await hierarchyAccessRepository.Get(selectedPlant.Id) == null)
            {
                // Clears the selection both on screen and in the repository, so the next Populate
                // takes the no-plant branch; LoadFlc has already emptied flcs for this case.
                plantSelected = false;
                view.SetSelectedPlantPlaceholder(TK.Assets.SelectPlant);
                view.SetDownloadProgress(PlantDownloadState.NotDownloaded, 0f);
                view.ShowAlert(TK.Assets.AccessToPlantRemovedTitle,
                    TK.Assets.AccessToPlantRemovedMessage(selectedPlant.Name));
                await assetsHierarchyRepository.SetSelectedPlant(companyId, null);
            }
            else
            {
                plantSelected = true;
                view.SetSelectedPlant(selectedPlantValue.Name);
                // State and progress come from the downloader's per-plant tracking, so a download
                // started elsewhere shows here as running.
                view.SetDownloadProgress(plantDownloader.GetDownloadStateForPlant(selectedPlantValue.Id),
                    plantDownloader.GetProgressForPlant(selectedPlantValue.Id));
            }
        }
        else
        {
            plantSelected = false;
            view.SetSelectedPlantPlaceholder(TK.Assets.SelectPlant);
            view.SetDownloadProgress(PlantDownloadState.NotDownloaded, 0f);
        }

        // The update option is offered only when a plant with access is selected and the device is
        // connected.
        view.ShowUpdatePlantView(plantSelected && network.IsConnected);

        // Must follow the plantSelected assignments above, because the empty-state message depends
        // on that flag.
        UpdateEmptyState();

        // show progress bar for uploading ad hoc assets and routes
        var progress = uploadService.UploadProgress;
        // A running upload takes priority; only when idle is the count of unsynced ad hoc route
        // ids shown, so three waiting ids show 3 and none hides the bar.
        if (progress.InProgress)
        {
            view.ShowUploadProgress(progress.Progress);
        }
        else
        {
            // show number of zero or more waiting ad hoc assets and routes
            var unsyncedAdHocCheckouts = await routesRepository.GetAllUnsyncedAdHocRouteIds();
            if (unsyncedAdHocCheckouts.Any())
            {
                view.ShowNumberOfAssetsWaiting(unsyncedAdHocCheckouts.Count);
            }
            else
            {
                view.HideUploadProgress();
            }
        }

        // Always returns true; failures in the awaited calls surface as exceptions rather than as
        // false.
        return true;
    }

    public void InitView()
    {
        view.SetAutomationIds("HierarchyFunctionalLocations.text_empty_state");
        
        // show banner if current message is present
        var currentMessage = bannerMessageService.GetCurrentMessage();
        if (currentMessage != null)
        {
            view.ShowBanner(currentMessage);
        }
    }

    public void ConnectListeners()
    {
        // Each handler attached here is detached in DisconnectListeners; the two calls must stay
        // paired, or a handler is attached twice.
        plantDownloader.OnProgressUpdated += PlantDownloader_OnProgressUpdated;
        plantDownloader.OnStateChanged += PlantDownloader_OnStateChanged;

        uploadService.OnUploadProgressChanged += OnUploadProgress;

        mainAppStart.OnEnabled += OnMainAppEnabled;
    }

    public void DisconnectListeners()
    {
        plantDownloader.OnProgressUpdated -= PlantDownloader_OnProgressUpdated;
        plantDownloader.OnStateChanged -= PlantDownloader_OnStateChanged;

        uploadService.OnUploadProgressChanged -= OnUploadProgress;

        mainAppStart.OnEnabled -= OnMainAppEnabled;
    }

    private void OnMainAppEnabled(bool enabled)
    {
        view.SetUserInteractionEnabled(enabled);
    }

    public void FlcTapped(string flcId)
    {
        view.ShowFunctionalLocation(flcId);
    }

    /// <summary>
    /// The event carries only the progress value, so the state is read back from the downloader for
    /// the same plant id.
    /// </summary>
    private void PlantDownloader_OnProgressUpdated(string plantId, float progress)
    {
        view.SetDownloadProgress(plantDownloader.GetDownloadStateForPlant(plantId), progress);
    }

    /// <summary>
    /// An async void event handler, so the downloader cannot await it. On Downloaded it reloads the
    /// list, the empty state and the last-update text; in every state it then shows the new state
    /// with the downloader's current progress.
    /// </summary>
    private async void PlantDownloader_OnStateChanged(string plantId, PlantDownloadState state)
    {
        if (state == PlantDownloadState.Downloaded)
        {
            var companyId = await userSettings.GetSelectedCompanyId();
            var selectedPlant = await assetsHierarchyRepository.GetSelectedPlant(companyId);
            await LoadFlc(selectedPlant);
            UpdateEmptyState();
            view.SetFlcs(flcs);
            var lastDownloaded = selectedPlant?.AssetsLastDownloaded;
            view.SetPlantUpdatedAtText(TK.Assets.AssetsPlantDetailsLastUpdatedTitle, 
                (lastDownloaded.HasValue
                    ? DateTimeUtils.ToBrilaNorDateFormat(lastDownloaded.Value)
                    : null) ?? "-");
        }

        view.SetDownloadProgress(state, plantDownloader.GetProgressForPlant(plantId));
    }

    /// <summary>
    /// Any location hides the empty state; with none, the message depends on plantSelected while
    /// the title stays the same.
    /// </summary>
    private void UpdateEmptyState()
    {
        var title = TK.Assets.SelectAPlantTitle;
        if (flcs.Count > 0)
        {
            view.HideEmptyState();
        }
        else
        {
            var message = !plantSelected
                ? TK.Assets.AssetsSelectPlantInstruction
                : TK.Assets.PlantHasNoAssets;
            view.ShowEmptyState(title, message);
        }
    }

    /// <summary>
    /// Sets the flcs field rather than returning a value. It asks for the assets of each location
    /// one by one, so a plant with 5 locations makes 6 repository calls; locations A with 2 assets
    /// and B with none yield only A, in the repository's order.
    /// </summary>
    private async Task LoadFlc(AdHocRoutePlant? selectedPlant)
    {
        if (selectedPlant == null)
        {
            flcs = new List<HierarchyFlcViewModel>();
            return;
        }

        // don't show anything if user lost hierarchy access
        if (await hierarchyAccessRepository.Get(selectedPlant.Id) == null)
        {
            flcs = new List<HierarchyFlcViewModel>();
            return;
        }
        
        var nodes = await assetsHierarchyRepository.GetFunctionalLocations(selectedPlant.Id);
        // filter out flc without assets
        var flcsWithAssets = new List<FunctionalLocation>();
        foreach (var flc in nodes)
        {
            var assets = await assetsHierarchyRepository.GetAssetsForFunctionalLocation(flc.Id);
            if (assets.Any())
            {
                flcsWithAssets.Add(flc);
            }
        }
        flcs = flcsWithAssets.Select(node => new HierarchyFlcViewModel()
        {
            FlcId = node.Id,
            Name = node.Name,
            Description = node.Description
        }).ToList();
    }

    public async Task UpdatePlant()
    {
        // The network flag is checked first, so the ping is skipped when offline; both failures
        // show the same unstable-connection alert.
        if (!network.IsConnected || !await pingApi.Ping())
        {
            view.ShowAlert(TK.CouldNotDownloadTitle, TK.InternetConnectionUnstable);
            return;
        }

        // While the downloader reports a download in progress, the call returns without any
        // feedback.
        if (plantDownloader.IsDownloading)
        {
            return;
        }

        var companyId = await userSettings.GetSelectedCompanyId();
        var selectedPlant = await assetsHierarchyRepository.GetSelectedPlant(companyId);

        logger.Info("Updating Hierarchy tab plant");
        try
        {
            // A false result and an exception both end in the same PlantUpdateFailed message, and
            // only the exception is logged. Progress and completion reach the view through the
            // downloader events, not through this method.
            var success = await plantDownloader.DownloadAssetsForPlant(selectedPlant.Id);
            if (!success)
            {
                await view.PlantUpdateFailed(
                    TK.Assets.AssetsCouldNotDownloadPlantTitle,
                    TK.Assets.AssetsCouldNotDownloadPlantMessage);
            }
        }
        catch (Exception e)
        {
            logger.Error(e, "Failed to update Hierarchy tab plant");
            await view.PlantUpdateFailed(
                TK.Assets.AssetsCouldNotDownloadPlantTitle,
                TK.Assets.AssetsCouldNotDownloadPlantMessage);
        }
    }

    /// <summary>
    /// Banner service callbacks are forwarded straight to the view.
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
