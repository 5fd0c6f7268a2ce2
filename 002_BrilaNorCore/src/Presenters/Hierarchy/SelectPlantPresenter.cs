/*
 * Drives the plant picker: it lists a company's plants in sections, starts asset downloads for a
 * plant and keeps one plant marked as selected. Populate refreshes the plant list from the server
 * when the network is connected and reports failures as alerts. It then always rebuilds the
 * sections from the local repository. The sections list is the shared state: CreateSections
 * replaces it, while the progress handler and SelectPlant change view models inside it and ask the
 * view to redraw one plant. Download progress and state changes reach the view only after
 * ConnectListeners, and each state change triggers a full rebuild.
 */
using Foundation;
using System.Linq;
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Utils.ErrorHandling.Exceptions;
using BrilaNor.Core.Api.Exceptions;

namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class SelectPlantPresenter : IPresenterLifecycleAsync
    {
        private readonly ISelectPlantView view;
        private readonly IAssetsDownloader assetsDownloader;
        private readonly IPlantDownloader plantDownloader;
        private readonly ISQLiteAdHocRouteHierarchyRepository assetsHierarchyRepository;
        private readonly IUserSettings userSettings = CoreIocContainer.Resolve<IUserSettings>();
        /// <summary>
        /// ShowInfo writes the plant and company ids into this shared payload before asking the
        /// view to show plant info.
        /// </summary>
        private readonly PlantDetailsPayload plantInfoPayload = CoreIocContainer.Resolve<PlantDetailsPayload>();
        private readonly ILogger logger;
        private readonly INetwork network;
        private readonly IPingApi pingApi;

        /// <summary>
        /// Holds the current section layout. It starts empty, so InitView shows an empty list.
        /// CreateSections replaces it wholesale on each rebuild, so view models taken from an
        /// earlier list are no longer the ones shown.
        /// </summary>
        private List<PlantsSectionViewModel> sections = new List<PlantsSectionViewModel>();

        public SelectPlantPresenter(ISelectPlantView view)
        {
            this.view = view;
            assetsDownloader = CoreIocContainer.Resolve<IAssetsDownloader>();
            plantDownloader = CoreIocContainer.Resolve<IPlantDownloader>();
            assetsHierarchyRepository = CoreIocContainer.Resolve<ISQLiteAdHocRouteHierarchyRepository>();
            userSettings = CoreIocContainer.Resolve<IUserSettings>();
            logger = CoreIocContainer.Resolve<ILogger>();
            network = CoreIocContainer.Resolve<INetwork>();
            pingApi = CoreIocContainer.Resolve<IPingApi>();
        }

        public void InitView()
        {
            // The empty state stays hidden until UpdatePlants has computed real sections.
            view.SetEmptyStateVisibility(false);
            view.SetPlants(sections);
        }

        public void ConnectListeners()
        {
            assetsDownloader.OnProgressUpdated += AssetDownloader_OnProgressUpdated;
            assetsDownloader.OnStateChanged += AssetDownloader_OnStateChanged;
        }

        public void DisconnectListeners()
        {
            assetsDownloader.OnProgressUpdated -= AssetDownloader_OnProgressUpdated;
            assetsDownloader.OnStateChanged -= AssetDownloader_OnStateChanged;
        }

        /// <summary>
        /// Offline, the server fetch is skipped and only locally stored plants are listed. Every
        /// fetch error is caught and shown as an alert, so UpdatePlants still runs afterwards.
        /// </summary>
        public async Task<bool> Populate()
        {
            if (network.IsConnected)
            {
                var companyId = await userSettings.GetSelectedCompanyId();
                view.SetLoadingSpinnerVisible(true);
                // The catch clauses are tried top to bottom: unauthorized and role errors first,
                // then unstable-network errors. Only the remaining exceptions are logged.
                try
                {
                    await plantDownloader.FetchPlants(companyId);
                }
                catch (UnauthorizedResponseException)
                {
                    view.ShowAlert(TK.LoginExpiredTitle, TK.LoginExpiredMessage);
                }
                catch (BraretoRoleException)
                {
                    view.ShowAlert(TK.Assets.AssetsCouldNotDownloadPlantsTitle, TK.Login.LoginNoAccess);
                }
                catch (Exception e) when (e.IsUnstableNetwork())
                {
                    view.ShowAlert(TK.Assets.AssetsCouldNotDownloadPlantsTitle, TK.InternetConnectionUnstable);
                }
                catch (Exception e)
                {
                    logger.Error(e, "failed to download plant");
                    view.ShowAlert(TK.Assets.AssetsCouldNotDownloadPlantsTitle, TK.Assets.AssetsCouldNotDownloadPlantsMessage);
                }
                finally
                {
                    // The spinner is hidden on both success and failure.
                    view.SetLoadingSpinnerVisible(false);
                }
            }

            await UpdatePlants();
            return true;
        }

        /// <summary>
        /// Rebuilds every plant view model from the repository, with live progress and in-flight
        /// state taken from the downloader, then regenerates the sections. The empty state appears
        /// only when the company has no plants at all, since CreateSections then produces no
        /// sections.
        /// </summary>
        private async Task UpdatePlants()
        {
            var companyId = await userSettings.GetSelectedCompanyId();
            var allPlants = (await assetsHierarchyRepository.GetPlantsForCompany(companyId))
                .Select(plant => new PlantViewModel()
                {
                    Id = plant.Id,
                    Name = plant.Name,
                    Site = plant.SiteName,
                    DownloadProgress = assetsDownloader.GetProgressForPlant(plant.Id),
                    DownloadState = GetDownloadStateForPlant(plant),
                    LastDownloaded = plant.AssetsLastDownloaded,
                    Selected = plant.Selected
                })
                .ToList();
            CreateSections(allPlants);

            view.SetPlants(sections);
            view.SetEmptyStateVisibility(sections.Count == 0);
        }

        /// <summary>
        /// The plant the downloader is working on counts as Downloading even if it was downloaded
        /// before. For any other plant, the presence of a last-downloaded time decides.
        /// </summary>
        PlantDownloadState GetDownloadStateForPlant(AdHocRoutePlant plant)
        {
            if (assetsDownloader.CurrentPlantId == plant.Id)
            {
                return PlantDownloadState.Downloading;
            }

            return plant.AssetsLastDownloaded.HasValue ? PlantDownloadState.Downloaded : PlantDownloadState.NotDownloaded;
        }

        /// <summary>
        /// Updates the matching row in place. Progress for an id that is not found in any searched
        /// section is dropped.
        /// </summary>
        private void AssetDownloader_OnProgressUpdated(string plantId, float progress)
        {
            var plant = GetPlantViewModel(plantId);
            if (plant == null) return;
            plant.DownloadProgress = progress;
            view.UpdatePlant(plant);
        }

        /// <summary>
        /// Any state change reloads all plants, so a plant can change sections. For example, it
        /// moves from an available section to Downloaded once it starts downloading.
        /// </summary>
        private async void AssetDownloader_OnStateChanged(string plantId, PlantDownloadState state)
        {
            await UpdatePlants();
        }

        PlantViewModel GetPlantViewModel(string plantId)
        {
            foreach (var section in sections)
            {
                // Only these section types carry plant lists; CreateSections builds the others
                // with null plant lists.
                if (section.Type is PlantsSectionType.Downloaded
                    or PlantsSectionType.AvailableFirst
                    or PlantsSectionType.AvailableRest)
                {
                    var plant = section.Plants.FirstOrDefault(x => x.Id == plantId);
                    if (plant != null) return plant;
                }
            }

            return null;
        }

        /// <summary>
        /// The selection is looked up only in the Downloaded section, so a selected plant that sits
        /// in an available section is not found here.
        /// </summary>
        PlantViewModel GetSelectedPlantViewModel()
        {
            foreach (var section in sections)
            {
                if (section.Type == PlantsSectionType.Downloaded)
                {
                    var plant = section.Plants.FirstOrDefault(x => x.Selected);
                    if (plant != null) return plant;
                }
            }

            return null;
        }

        /// <summary>
        /// This is the unforced path: a plant that is neither downloading nor downloaded is
        /// ignored.
        /// </summary>
        public async Task SelectPlant(PlantViewModel plant)
        {
            await SelectPlant(plant, false);
        }

        public async void ShowInfo(PlantViewModel plant)
        {
            plantInfoPayload.PlantId = plant.Id;
            plantInfoPayload.CompanyId = await userSettings.GetSelectedCompanyId();
            view.ShowPlantInfo();
        }

        /// <summary>
        /// Clears the previous selection in memory, then stores the new one for the company.
        /// Passing null clears the stored selection. If the plant was already selected, it is unset
        /// and set again, and UpdatePlant is called for it twice.
        /// </summary>
        async Task SelectPlant(PlantViewModel plant, bool shouldForce)
        {
            if (!shouldForce)
            {
                // The property pattern also fails for a null plant, so null goes on to the
                // clearing branch even without force.
                if (plant is { DownloadState: not PlantDownloadState.Downloading and not PlantDownloadState.Downloaded })
                {
                    return;
                }
            }

            var previouslySelectedPlant = GetSelectedPlantViewModel();
            if (previouslySelectedPlant != null)
            {
                previouslySelectedPlant.Selected = false;
            }

            var companyId = await userSettings.GetSelectedCompanyId();
            if (plant != null)
            {
                await assetsHierarchyRepository.SetSelectedPlant(companyId, plant.Id);
                plant.Selected = true;
                view.UpdatePlant(plant);
            }
            else
            {
                await assetsHierarchyRepository.SetSelectedPlant(companyId, null);
            }

            if (previouslySelectedPlant != null)
            {
                view.UpdatePlant(previouslySelectedPlant);
            }
        }

        /// <summary>
        /// The checks run in order: connectivity, a ping, then token expiry with a refresh attempt.
        /// Any failure shows an alert and returns before anything is selected or downloaded.
        /// </summary>
        public async void DownloadPlant(PlantViewModel plant)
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

            var authTokenProvider = CoreIocContainer.Resolve<IAuthTokenProvider>();
            if (authTokenProvider.IsTokenExpired())
            {
                try
                {
                    var isRefreshSucessful = await authTokenProvider.RefreshToken();
                    if (!isRefreshSucessful)
                    {
                        view.ShowAlert(TK.LoginExpiredTitle, TK.LoginExpiredMessage);
                        return;
                    }
                }
                catch (UnauthorizedResponseException)
                {
                    view.ShowAlert(TK.LoginExpiredTitle, TK.LoginExpiredMessage);
                    return;
                }
                catch (Exception e)
                {
                    logger.WithParam("plantId", plant.Id).Error(e, "Failed to download plant");
                    view.ShowAlert(TK.Assets.AssetsCouldNotDownloadPlantTitle, TK.Assets.AssetsCouldNotDownloadPlantMessage);
                    return;
                }

            }

            // When no plant is selected yet, the plant being downloaded is selected first with
            // force, which skips the download-state check.
            var selectedPlant = GetSelectedPlantViewModel();
            if (selectedPlant == null)
            {
                await SelectPlant(plant, true);
            }

            // This stays false when DownloadAssetsForPlant throws, so a false result and a caught
            // exception both lead to clearing the selection. That clears whichever plant is
            // selected, not only one chosen in this call.
            var isDownloaded = false;
            try
            {
                isDownloaded = await assetsDownloader.DownloadAssetsForPlant(plant.Id);
            }
            catch (HttpRequestException)
            {
                view.ShowAlert(TK.Assets.AssetsCouldNotDownloadPlantTitle, TK.InternetConnectionUnstable);
            }
            catch (Exception e)
            {
                logger.WithParam("plantId", plant.Id).Error(e, "Failed to download plant");
                view.ShowAlert(TK.Assets.AssetsCouldNotDownloadPlantTitle, TK.Assets.AssetsCouldNotDownloadPlantMessage);
            }

            if (!isDownloaded)
            {
                await SelectPlant(null, true);
            }
        }

        /// <summary>
        /// Stops the downloader's current job; no plant id is passed, so it is not tied to a
        /// particular plant.
        /// </summary>
        public void CancelSelectedPlantDownload()
        {
            assetsDownloader.Cancel();
        }

        /// <summary>
        /// The layout is an Instruction header, then Downloaded (plants downloaded or downloading)
        /// or DownloadedEmpty, then one group per site in site-name order. Example: site A fully
        /// downloaded and site B with one plant not downloaded gives Instruction, Downloaded,
        /// AllPlantsDownloadedTitle, AllPlantsDownloadedSite for A, AllPlantsDownloaded, then
        /// AvailableRest for B.
        /// </summary>
        void CreateSections(List<PlantViewModel> allPlants)
        {
            var downloadedPlants = allPlants
                .Where(x => x.DownloadState is PlantDownloadState.Downloaded or PlantDownloadState.Downloading)
                .ToList();

            var allPlantsSites = allPlants
                .GroupBy(x => x.Site)
                .OrderBy(x => x.Key)
                .Select(x => x.ToList())
                .ToList();

            // With no plants there are no sections at all, not even the instruction header, which
            // is what makes UpdatePlants show the empty state.
            if (allPlantsSites.Count == 0)
            {
                sections = new List<PlantsSectionViewModel>();
                return;
            }

            sections = new List<PlantsSectionViewModel>
            {
                new PlantsSectionViewModel(PlantsSectionType.Instruction, null, null)
            };

            if (downloadedPlants.Count > 0)
            {
                sections.Add(new PlantsSectionViewModel(PlantsSectionType.Downloaded, downloadedPlants, null));
            }
            else
            {
                sections.Add(new PlantsSectionViewModel(PlantsSectionType.DownloadedEmpty, null, null));
            }

            var isFirstSite = true;
            // A site counts as fully downloaded when none of its plants is NotDownloaded, so a
            // plant that is still downloading counts as done here.
            foreach (var sitePlants in allPlantsSites)

            {
                // Check if all plants have been downloaded
                if (sitePlants.FindAll(x => x.DownloadState == PlantDownloadState.NotDownloaded).IsNullOrEmpty())
                {
                    // A null site name falls back to the empty text; otherwise the site name is
                    // shown in upper case.
                    var siteName = sitePlants.FirstOrDefault()?.Site != null ? XString.Literal(sitePlants.FirstOrDefault()?.Site.ToUpper()) : TK.Empty;
                    // The all-downloaded title is added only when the first site in order is fully
                    // downloaded, once and before that site. A later fully downloaded site gets no
                    // title.
                    if (isFirstSite)
                    {
                        sections.Add(new PlantsSectionViewModel(PlantsSectionType.AllPlantsDownloadedTitle, null, null));
                        isFirstSite = false;
                    }

                    sections.Add(new PlantsSectionViewModel(PlantsSectionType.AllPlantsDownloadedSite, null, siteName));
                    sections.Add(new PlantsSectionViewModel(PlantsSectionType.AllPlantsDownloaded, null, TK.Assets.AllPlantsDownloaded));
                    continue;
                }


                // Only the first site in order uses AvailableFirst. Its list holds just the
                // not-downloaded plants, because downloaded and downloading plants already appear
                // in the Downloaded section.
                var sectionType = isFirstSite ? PlantsSectionType.AvailableFirst : PlantsSectionType.AvailableRest;
                var notDownloadedPlants = sitePlants
                    .Where(x => x.DownloadState is not (PlantDownloadState.Downloaded or PlantDownloadState.Downloading))
                    .ToList();
                sections.Add(new PlantsSectionViewModel(sectionType, notDownloadedPlants, null));
                isFirstSite = false;
            }

        }
    }
}
