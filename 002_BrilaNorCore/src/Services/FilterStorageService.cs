/*
 * Stores per-company filter items for a site-and-plant hierarchy, where level-0 items are sites
 * and level-1 items are plants linked to their site by ParentId. Reads go through an in-memory
 * cache keyed by company id and guarded by cacheLock, and public reads return copies made with
 * Copy, so callers' edits do not touch cached items. The first read for a company with no stored
 * rows saves and caches defaults from the hierarchy repository. RefreshFilter rebuilds the items
 * from the hierarchy, carries selections over by id, persists them and passes a copy to
 * OnFilterRefreshed.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public interface IFilterStorageService
{
    public Task<bool> IsAnyItemSelected();
    public Task<List<FilterItem>> GetAllFilterItems();
    public Task UpdateFilterItems(string companyId, List<FilterItem> items);
    public Task<List<string>> GetSelectedPlantIds();

    public Task RefreshFilter();
    Action<List<FilterItem>> OnFilterRefreshed { get; set; }
}

public class FilterStorageService : IFilterStorageService
{
    private readonly ISQLiteHierarchyRepository hierarchyRepository;
    private readonly ISQLiteFilterRepository filterRepository;
    private readonly IUserSettings userSettings;
    /// <summary>
    /// Invoked at the end of RefreshFilter with a copy of the new items, on whatever thread
    /// completes the refresh.
    /// </summary>
    public Action<List<FilterItem>> OnFilterRefreshed { get; set; }
    private readonly object cacheLock = new();
    /// <summary>
    /// Maps company id to its cached list; the lists are handed out only as copies.
    /// </summary>
    private readonly Dictionary<string, List<FilterItem>> cachedFilterItems = new();

    public FilterStorageService(ISQLiteHierarchyRepository hierarchyRepository,
        ISQLiteFilterRepository filterRepository, IUserSettings userSettings)
    {
        this.hierarchyRepository = hierarchyRepository;
        this.filterRepository = filterRepository;
        this.userSettings = userSettings;
    }

    public async Task<bool> IsAnyItemSelected()
    {
        // An empty company id yields an empty list, and so false.
        return IsAnySelected(await GetAllFilterItems().ConfigureAwait(false));
    }

    public async Task<List<FilterItem>> GetAllFilterItems()
    {
        var selectedCompanyId = await userSettings.GetSelectedCompanyId().ConfigureAwait(false);
        return await GetFilterItems(selectedCompanyId).ConfigureAwait(false);
    }

    public async Task UpdateFilterItems(string companyId, List<FilterItem> items)
    {
        // The repository is written before the cache, and the cache stores the caller's list
        // itself rather than a copy.
        await filterRepository.InsertOrReplace(items).ConfigureAwait(false);
        lock (cacheLock)
        {
            cachedFilterItems[companyId] = items;
        }
    }

    public async Task<List<string>> GetSelectedPlantIds()
    {
        var filterItems = await GetAllFilterItems().ConfigureAwait(false);
        if (!IsAnySelected(filterItems))
        {
            // With no selection every plant is returned: plants P1 and P2 under S1 with nothing
            // ticked give [P1, P2].
            return filterItems.Where(x => x.Level == 1).Select(x => x.Id).ToList();
        }

        // A selected site contributes every item whose ParentId is that site. Ticking S1 (children
        // P1, P2) and plant P3 under S2 gives {P1, P2, P3}, and the set drops a plant picked both
        // ways.
        var leafSites = filterItems.Where(x => x.Level == 0 && x.Selected);
        var plantIds = new HashSet<string>();
        foreach (var site in leafSites)
        {
            foreach (var plant in filterItems.Where(x => x.ParentId == site.Id))
            {
                plantIds.Add(plant.Id);
            }
        }

        var selectedPlantIds = filterItems.Where(x => x.Level == 1 && x.Selected).Select(x => x.Id);
        plantIds.UnionWith(selectedPlantIds);
        return plantIds.ToList();
    }

    public async Task RefreshFilter()
    {
        // Clear the cached filter items so that the next time we get the filter items, we get the updated ones
        lock (cacheLock)
        {
            cachedFilterItems.Clear();
        }

        var selectedCompanyId = await userSettings.GetSelectedCompanyId().ConfigureAwait(false);

        if (string.IsNullOrEmpty(selectedCompanyId))
        {
            // With no company the cache stays cleared and no event fires.
            return;
        }

        // Remember the selected values before clearing the old filter items
        var oldFilterItems = await GetFilterItems(selectedCompanyId, false).ConfigureAwait(false);
        // ToDictionary throws if two stored items share an Id.
        var oldItemsById = oldFilterItems.ToDictionary(x => x.Id);

        var newItems = await GetDefaultFilterItems(selectedCompanyId).ConfigureAwait(false);
        foreach (var newItem in newItems)
        {
            // New items absent before keep their default Selected value; old items missing from
            // the hierarchy are not carried over.
            if (oldItemsById.TryGetValue(newItem.Id, out var oldItem))
            {
                newItem.Selected = oldItem.Selected;
            }
        }

        await filterRepository.DeleteAndInsert(selectedCompanyId, newItems).ConfigureAwait(false);
        lock (cacheLock)
        {
            cachedFilterItems[selectedCompanyId] = newItems;
        }

        // Handlers get a copy, so their edits leave the cached list untouched.
        OnFilterRefreshed?.Invoke(CopyFilterItems(newItems));
    }

    private async Task<List<FilterItem>> GetFilterItems(string? selectedCompanyId, bool shouldCache = true)
    {
        if (string.IsNullOrEmpty(selectedCompanyId))
        {
            return new List<FilterItem>();
        }

        lock (cacheLock)
        {
            if (cachedFilterItems.TryGetValue(selectedCompanyId, out var items))
            {
                // A cache hit skips the repository entirely.
                return CopyFilterItems(items);
            }
        }

        List<FilterItem>? filterItems;
        if (await filterRepository.Count(selectedCompanyId) == 0)
        {
            // We haven't set up a filter yet, give an inital default value
            var availableFilterItems =
                await GetDefaultFilterItems(selectedCompanyId).ConfigureAwait(false);
            // Seeding goes through UpdateFilterItems, which caches the list even when shouldCache
            // is false.
            await UpdateFilterItems(selectedCompanyId, availableFilterItems)
                .ConfigureAwait(false);
            filterItems = availableFilterItems;
        }
        else
        {
            filterItems = (await filterRepository
                .Get(selectedCompanyId).ConfigureAwait(false)).ToList();
        }

        if (!shouldCache)
        {
            // Uncached reads return the list itself; RefreshFilter only reads it to copy
            // selections.
            return filterItems;
        }

        lock (cacheLock)
        {
            cachedFilterItems[selectedCompanyId] = filterItems;
            return CopyFilterItems(filterItems);
        }
    }

    private static bool IsAnySelected(IEnumerable<FilterItem> filterItems)
    {
        return filterItems.Any(x => x.Selected);
    }

    private async Task<List<FilterItem>> GetDefaultFilterItems(string? companyId)
    {
        return (await hierarchyRepository.GetFilterItems(companyId).ConfigureAwait(false)).ToList();
    }

    private static List<FilterItem> CopyFilterItems(IEnumerable<FilterItem> items)
    {
        // Every item is copied, so the returned list and its items are independent of the source.
        return items.Select(x => x.Copy()).ToList();
    }
}
