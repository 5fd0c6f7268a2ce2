/*
 * Lists route templates that can be walked again and creates a route from one of them. Templates
 * for the selected company are filtered by the filter service, sorted by name and kept as view
 * models. Selecting one creates a route instance, records its id in ScrollToRoutePayload and
 * navigates to its functional locations.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.RouteTemplates;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters;

public class RewalkRoutePresenter
{
    private readonly IRewalkRouteView view;
    private readonly IRouteTemplateService routeTemplateService;
    private readonly ISQLiteRouteTemplatesRepository routeTemplateRepository;
    private readonly IUserSettings userSettings;
    /// <summary>
    /// Replaced on each load; selection looks up templates in this list.
    /// </summary>
    private List<RewalkableRouteViewModel> rewalkableRoutes = new();

    public RewalkRoutePresenter(IRewalkRouteView view)
    {
        this.view = view;
        routeTemplateService = CoreIocContainer.Resolve<IRouteTemplateService>();
        routeTemplateRepository = CoreIocContainer.Resolve<ISQLiteRouteTemplatesRepository>();
        userSettings = CoreIocContainer.Resolve<IUserSettings>();
    }

    public async Task LoadRouteTemplates()
    {
        var companyId = await userSettings.GetSelectedCompanyId();
        var templates = await routeTemplateRepository.GetRewalkableRouteTemplatesFiltered(companyId);
        templates = await CoreIocContainer.Resolve<IFilterRoutesService>().FilterRewalkableRoutes(templates);
        var items = templates.OrderBy(template => template.Name)
            .Select(template => new RewalkableRouteViewModel { Id = template.Id, Name = template.Name });
        rewalkableRoutes = items.ToList();
        view.OnRewalkableRoutesUpdated(rewalkableRoutes);
    }

    public async Task RouteTemplateSelected(string templateId)
    {
        var route = await CreateRouteFromTemplate(templateId);
        view.OnNavigateToFunctionalLocationsView(route.Id, route.Name);
    }

    private async Task<Route> CreateRouteFromTemplate(string id)
    {
        // The id must come from the last loaded list; otherwise vm is null and setting Loading
        // throws.
        var vm = rewalkableRoutes.FirstOrDefault(r => r.Id == id);
        vm.Loading = true;
        view.OnRewalkableRouteUpdated(vm);
        // The second argument is the current UTC time plus one day, in Unix milliseconds.
        var route = await routeTemplateService
            .CreateRouteInstance(id, DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds());
        // Stores the new route id for a later one-time read through TryGetNextRouteId.
        CoreIocContainer.Resolve<ScrollToRoutePayload>().Populate(route.Id);
        vm.Loading = false;
        view.OnRewalkableRouteUpdated(vm);
        return route;
    }
}

public class RewalkableRouteViewModel
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool Loading { get; set; }
}
