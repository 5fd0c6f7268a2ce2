/*
 * Shows one plant's name, site, asset count and last download time, and lets the user re-download
 * or delete it. The plant and company ids come from a PlantDetailsPayload resolved from the
 * container during construction, so that payload must be registered before the presenter is
 * created. InitView lays out the rows with empty values, Populate fills them from the repository,
 * and a Downloaded event for this plant repopulates them. Deletion runs only after the view's
 * confirmation callback reports true.
 */
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using Foundation;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy;

public class HierarchyPlantDetailsPresenter : IPresenterLifecycleAsync
{
    private readonly string plantId;
    private readonly string companyId;
    private readonly IPlantDetailsView view;
    private readonly ISQLiteAdHocRouteHierarchyRepository repository;
    private readonly IAssetsDownloader assetsDownloader;
    private readonly IAssetImagesSyncManager assetImagesSyncManager;
    private readonly IAdditionalFilesSyncManager additionalFilesSyncManager;
    private readonly INetwork network;
    private readonly ILogger logger;
    private readonly IPingApi pingApi;

    public HierarchyPlantDetailsPresenter(IPlantDetailsView view)
    {
        this.view = view;
        
        // Both ids are read here into readonly fields and kept for the presenter's lifetime.
        plantId = CoreIocContainer.Resolve<PlantDetailsPayload>().PlantId;
        companyId = CoreIocContainer.Resolve<PlantDetailsPayload>().CompanyId;
        repository = CoreIocContainer.Resolve<ISQLiteAdHocRouteHierarchyRepository>();
        assetsDownloader = CoreIocContainer.Resolve<IAssetsDownloader>();
        assetImagesSyncManager = CoreIocContainer.Resolve<IAssetImagesSyncManager>();
        additionalFilesSyncManager = CoreIocContainer.Resolve<IAdditionalFilesSyncManager>();
        network = CoreIocContainer.Resolve<INetwork>();
        logger = CoreIocContainer.Resolve<ILogger>();
        pingApi = CoreIocContainer.Resolve<IPingApi>();
    }

    public void ConnectListeners()
    {
        assetsDownloader.OnStateChanged += OnPlantDownloadStateChanged;
    }

    public void DisconnectListeners()
    {
        assetsDownloader.OnStateChanged -= OnPlantDownloadStateChanged;
    }
    
    /// <summary>
    /// The parameter shadows the field, hence this.plantId; events for other plants are ignored.
    /// The spinner shows only during Downloading, Downloaded repopulates and then enables delete,
    /// and every other state disables delete.
    /// </summary>
    private async void OnPlantDownloadStateChanged(string plantId, PlantDownloadState state)
    {
        if (plantId != this.plantId)
        {
            return;
        }

        view.ShowLoadingSpinner(state == PlantDownloadState.Downloading);
        if (state == PlantDownloadState.Downloaded)
        {
            await Populate();
            view.SetDeleteButtonEnabled(true);
        }
        else
        {
            view.SetDeleteButtonEnabled(false);
        }
    }

    public void InitView()
    {
        // The rows start with null values, and Populate fills them in.
        view.SetItems((TK.Assets.AssetsPlantDetailsSiteTitle, null), 
                      (TK.Assets.AssetsPlantDetailsNumberOfAssetsTitle, null), 
                      (TK.Assets.AssetsPlantDetailsLastUpdatedTitle, null));
    }

    public async Task<bool> Populate()
    {
        var plant = await repository.GetPlant(plantId);
        var assets = await repository.GetAssetsForPlant(plantId);
        
        // If the plant is missing, the view stays unchanged even though its assets were queried.
        // Otherwise the count is Count() over the returned assets, so 12 assets show "12".
        if (plant != null)
        {
            view.SetTitle(plant.Name);
            view.SetItems((TK.Assets.AssetsPlantDetailsSiteTitle, plant.SiteName),
                          (TK.Assets.AssetsPlantDetailsNumberOfAssetsTitle, $"{assets.Count()}"),
                          (TK.Assets.AssetsPlantDetailsLastUpdatedTitle,
                              plant.AssetsLastDownloaded.HasValue
                                  ? DateTimeUtils.ToBrilaNorDateFormat(plant.AssetsLastDownloaded.Value)
                                  : null));
        }

        return true;
    }
    
    /// <summary>
    /// Being offline and a failed ping get distinct alerts. A false result and an exception share
    /// one alert, and only the exception is logged, tagged with the plant id.
    /// </summary>
    public async Task UpdatePlant()
    {
        if (!network.IsConnected)
        {
            view.ShowAlert(TK.NoNetworkConnectionTitle, TK.Assets.AssetsPlantSelectNoInternetMessage);
            return;
        }

        if (!await pingApi.Ping())
        {
            view.ShowAlert(TK.CouldNotDownloadTitle, TK.InternetConnectionUnstable);
            return;
        }

        try
        {            
            var success = await assetsDownloader.DownloadAssetsForPlant(plantId);
            if (!success)
            {
                view.ShowAlert(
                    TK.Assets.AssetsCouldNotDownloadPlantTitle, 
                    TK.Assets.AssetsCouldNotDownloadPlantMessage);
            }
        }
        catch (Exception e)
        {
            logger.WithParam("plantId", plantId).Error(e, "Failed to update plant");
            view.ShowAlert(TK.Assets.AssetsCouldNotDownloadPlantTitle, TK.Assets.AssetsCouldNotDownloadPlantMessage);
        }
    }

    public void DeleteDownloadedPlant()
    {
        // When confirmed, it clears the company's selected plant, deletes this plant's hierarchy,
        // then removes asset images and additional files no longer in use, and finally navigates
        // back; cleanup comes after the deletion so the plant's files count as unused. Declining
        // does nothing.
        view.ConfirmDelete(TK.Assets.AssetsConfirmRemovePlantTitle, 
            TK.Assets.AssetsConfirmRemovePlantMessage, async confirmed =>
        {
            if (confirmed)
            {
                await repository.SetSelectedPlant(companyId, null);
                await repository.DeleteHierarchy(plantId, false);
                await assetImagesSyncManager.RemoveUnusedAssetImages();
                await additionalFilesSyncManager.RemoveUnusedAdditionalFiles();
                view.GoBack();
            }
        });
    }
}
