/*
 * Lists the assets under one functional location, with a case-insensitive search filter and an
 * empty-state message. Populate loads assets only when the repository returns a selected plant for
 * the user's selected company; otherwise it clears the list. The full list stays in assets, and
 * GetFilteredAssets narrows it by searchText on every call. Populate and SearchTextChanged both
 * rebuild the shown list and the empty state from those two fields. Tapping an asset stores its id
 * in IHierarchyAssetPayload before the view opens the details page.
 */
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class HierarchyAssetsPresenter : IPresenterLifecycleAsync
    {
        private readonly IHierarchyAssetsView view;
        /// <summary>
        /// Null until SearchTextChanged is first called. Null and empty text both mean no
        /// filtering.
        /// </summary>
        private string searchText;

        private List<HierarchyAssetViewModel> assets = new List<HierarchyAssetViewModel>();

        private readonly ISQLiteAdHocRouteHierarchyRepository assetsHierarchyRepository;
        private readonly IUserSettings userSettings;
        private readonly string flocId;

        public HierarchyAssetsPresenter(IHierarchyAssetsView view, string flocId)
        {
            this.view = view;
            this.flocId = flocId;

            this.assetsHierarchyRepository = CoreIocContainer.Resolve<ISQLiteAdHocRouteHierarchyRepository>();  
            this.userSettings = CoreIocContainer.Resolve<IUserSettings>();
        }

        public async Task<bool> Populate()
        {
            string selectedCompanyId = await userSettings.GetSelectedCompanyId();
            var selectedPlant = await assetsHierarchyRepository.GetSelectedPlant(selectedCompanyId);

            if (selectedPlant != null)
            {
                await LoadAssets();

                view.SetAssets(GetFilteredAssets());
                // Hands the current search text back to the view so a reload keeps the filter the
                // user typed.
                view.SetSearchText(searchText);
            }
            else
            {
                // With no selected plant the list is cleared but SetAssets is not called. Only the
                // empty state below reflects the change.
                assets.Clear();
            }

            UpdateEmptyState();

            return true;
        }

        public void InitView()
        {
            view.SetAutomationIds("HierarchyAssets.text_search_empty_state");
        }

        public void ConnectListeners()
        {
        }

        public void DisconnectListeners()
        {
        }

        public void AssetTapped(string assetId)
        {
            // The id must be in the payload before the details page opens, because
            // HierarchyAssetPresenter reads it in its constructor.
            CoreIocContainer.Resolve<IHierarchyAssetPayload>().Populate(assetId);
            view.ShowAssetDetails();
        }

        /// <summary>
        /// With any visible asset the empty state is hidden. Otherwise, active search text gives
        /// the "no assets found" wording. Without search text the location truly has no assets, and
        /// only in that case is the collect button offered.
        /// </summary>
        private void UpdateEmptyState()
        {
            if (GetFilteredAssets().Count > 0)
            {
                view.HideEmptyState();
                return;
            }

            XString title;
            XString text;
            bool showCollectButton = false;

            if (!string.IsNullOrEmpty(searchText))
            {
                title = TK.Assets.NoAssetsFoundTitle;
                text = TK.Assets.NoAssetsFoundText;
            }
            else
            {
                title = TK.Assets.NoAssetsTitle;
                text = TK.Assets.FunctionalLocationHasNoAssets;
                showCollectButton = true;
            }

            view.ShowEmptyState(title, text, showCollectButton);
        }

        /// <summary>
        /// Matches the upper-invariant search text against both the name and a non-null
        /// description. For example, "pump" matches the name "Feed Pump" or a description
        /// containing "PUMP".
        /// </summary>
        private List<HierarchyAssetViewModel> GetFilteredAssets()
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                var upperSearchText = searchText.ToUpperInvariant();

                return assets
                    .Where(asset => asset.Name.ToUpperInvariant()
                    .Contains(upperSearchText) ||
                        (asset.Description != null && asset.Description.ToUpperInvariant()
                        .Contains(upperSearchText))).ToList();
            }

            // With no search text this returns the backing list itself, not a copy.
            return assets;
        }

        private async Task LoadAssets()
        {
            var adHocAssets = await assetsHierarchyRepository.GetAssetsForFunctionalLocation(flocId);
            // Replaces the whole list on each load, keeping only each node's id, label and
            // description.
            assets = adHocAssets
                .Select(node => new HierarchyAssetViewModel
                {
                    AssetId = node.Id,                   
                    Name = node.Label,
                    Description = node.Description
                })
                .ToList();
        }

        /// <summary>
        /// Stores the text first, so both the filtered list and the empty state use the new value.
        /// </summary>
        public void SearchTextChanged(string searchText)
        {
            this.searchText = searchText;
            view.SetAssets(GetFilteredAssets());
            UpdateEmptyState();
        }
    }
}
