/*
 * Narrows route templates to those whose plant, looked up per route in the hierarchy repository,
 * is among the plant ids the filter storage treats as selected. Lookups run one after another, one
 * repository call per route, and the input order is kept.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public interface IFilterRoutesService
{
    Task<List<IRouteTemplate>> FilterRewalkableRoutes(IEnumerable<IRouteTemplate> rewalkableRoutes);
}

public class FilterRoutesService : IFilterRoutesService
{
    private readonly IFilterStorageService filterStorageService;
    private readonly ISQLiteHierarchyRepository hierarchyRepository;


    public FilterRoutesService(IFilterStorageService filterStorageService, ISQLiteHierarchyRepository hierarchyRepository)
    {
        this.filterStorageService = filterStorageService;
        this.hierarchyRepository = hierarchyRepository;
    }

    private async Task<string> GetPlantForRouteTemplate(IRouteTemplate routeTemplate)
    {
        return await hierarchyRepository.GetPlantForRouteTemplate(routeTemplate.Id)
            .ConfigureAwait(false);
    }


    public async Task<List<IRouteTemplate>> FilterRewalkableRoutes(
        IEnumerable<IRouteTemplate> rewalkableRoutes)
    {
        // With no selection this holds every level-1 filter item, so only routes whose plant lies
        // outside the filter are dropped.
        var selectedPlantIds = await filterStorageService.GetSelectedPlantIds().ConfigureAwait(false);
        var res = new List<IRouteTemplate>();
        foreach (var route in rewalkableRoutes)
        {
            var plant = await GetPlantForRouteTemplate(route).ConfigureAwait(false);
            // An empty input gives an empty result without any plant lookups.
            if (selectedPlantIds.Contains(plant))
            {
                res.Add(route);
            }
        }

        return res;
    }
}
