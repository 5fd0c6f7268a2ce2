/*
 * Loads the stored filter items and the selected company's name, shows them, and writes every
 * selection change back under the company id. Populate must run first, because SelectItem and
 * ClearSelection work on the list it loads. Resume and Pause pair the subscription to refresh
 * events; a refresh replaces the list but keeps the company name already loaded.
 */
using System.Collections.Generic;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters
{
    public class FilterPresenter
    {
        private readonly IFilterView view;
        private readonly ISQLiteHierarchyRepository hierarchyRepository;
        private readonly IFilterStorageService filterStorageService;
        private readonly IUserSettings userSettings;
        private string companyName;
        private string companyId;
        private List<FilterItem> filterItems;

        public FilterPresenter(IFilterView view) 
        {
            hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
            filterStorageService = CoreIocContainer.Resolve<IFilterStorageService>();
            userSettings = CoreIocContainer.Resolve<IUserSettings>();
            this.view = view;
        }

        public void Resume()
        {
            filterStorageService.OnFilterRefreshed += OnFilterRefreshed;
        }
        public void Pause()
        {
            filterStorageService.OnFilterRefreshed -= OnFilterRefreshed;
        }

        public async Task Populate()
        {
            filterItems = await filterStorageService.GetAllFilterItems();
            (companyName, companyId) = await GetCompanyDetails();
            view.OnUpdateFilterItems(filterItems, companyName);
        }

        public void SelectItem(int index, bool selected)
        {
            // The index must fall within the loaded list. Each change saves the whole list.
            filterItems[index].Selected = selected;
            SaveFilter();
            view.OnSelectItem(index, filterItems[index].Selected);
        }

        public void ClearSelection()
        {
            foreach (FilterItem filterItem in filterItems)
            {
                filterItem.Selected = false;
            }
            // The list is saved before the view is redrawn with every item unselected.
            SaveFilter();
            view.OnUpdateFilterItems(filterItems, companyName);
        }

        private void SaveFilter()
        {
            filterStorageService.UpdateFilterItems(companyId, filterItems);
        }

        private async Task<(string, string)> GetCompanyDetails()
        {
            string? companyIdFromStorage = await userSettings.GetSelectedCompanyId();
            // A missing or empty stored company id yields two empty strings and skips the
            // company-name lookup.
            return string.IsNullOrEmpty(companyIdFromStorage)
                ? (string.Empty, string.Empty)
                : (await hierarchyRepository.GetCompanyNameById(companyIdFromStorage), companyIdFromStorage);
        }

        private void OnFilterRefreshed(List<FilterItem> filterItems)
        {
            // The refreshed list replaces the local one, so later selections edit and save that
            // list.
            this.filterItems = filterItems;
            view.OnUpdateFilterItems(filterItems, companyName);
        }

    }
}
