/*
 * Adds a second route under another site and plant beside the standard test route, then checks
 * that picking a site in the filter narrows the route list to that site's routes. SecondRoute
 * stores a template-2 hierarchy (company, site-2, plant-2) and a route of that template, so the
 * route can be tied to plant-2. Presenter output is read from FakeView recordings, taking the last
 * call of each view method.
 */
using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// The route filter (the plant picked on its screen: RouteScreenTests): a site picked in the filter leaves only its
// plants' routes in the route list.
public class FilterTests
{
    /// <summary>A second route of another template, under plant-2 of site-2 of the same company.</summary>
    internal static async Task SecondRoute(TestApp app)
    {
        // Every node, including the shared company node, gets template-2, so the company appears
        // in both templates' hierarchies.
        SQLiteHierarchyNodeInternal Node(string id, string parent, NodeType type, string name) =>
            new() { Id = id, ParentId = parent, Type = type, Name = name, RouteTemplateId = "template-2" };
        await app.Get<ISQLiteHierarchyRepository>().ReplaceRouteHierarchyNew("template-2", new List<SQLiteHierarchyNodeInternal>
        {
            Node(TestData.CompanyId, null, NodeType.Company, "Company"),
            Node("site-2", TestData.CompanyId, NodeType.Site, "North site"),
            Node("plant-2", "site-2", NodeType.Plant, "Mill"),
        });
        await app.Get<ISQLiteRoutesRepository>().AddOrUpdate(new Route
        {
            Id = "route-2", Name = "Evening round", TemplateId = "template-2", IsNew = true,
            DueDate = DateTimeOffset.UtcNow.AddDays(2).ToUnixTimeMilliseconds(),
            Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        });
    }

    [Fact]
    public async Task SelectedSiteLeavesOnlyItsPlantsRoutes()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        await SecondRoute(app);
        var (routesView, routes) = FakeView.Create<IRoutesView>();
        var routeList = new RouteListPresenter(routesView, FakeView.Create<IDownloadRoutesView>().View,
            FakeView.Create<IUploadControl>().View, FakeView.Create<IUploadView>().View);
        // This reads the names from the latest OnUpdateAllRoutes call, so after each Populate it
        // sees the newest list.
        List<string> Listed() => routes.Last<List<RouteViewModel>>(nameof(IRoutesView.OnUpdateAllRoutes)).Select(r => r.Name).ToList();
        await routeList.Populate();
        // Without a filter both routes are listed, the test data's route first.
        Assert.Equal(new[] { "Morning round", "Evening round" }, Listed());

        // The filter screen: sites with their plants below them.
        var (filterView, filter) = FakeView.Create<IFilterView>();
        var presenter = new FilterPresenter(filterView);
        presenter.Resume();
        await presenter.Populate();
        var items = filter.Last<List<FilterItem>>(nameof(IFilterView.OnUpdateFilterItems));
        // Each site is followed by its plant. The second route's site and plant come before the
        // test data's "Site" and "Plant".
        Assert.Equal(new[] { "North site", "Mill", "Site", "Plant" }, items.Select(i => i.DisplayName));
        // The call's second argument is the company name shown above the list.
        Assert.Equal("Company", (string)filter.Of(nameof(IFilterView.OnUpdateFilterItems)).Last()[1]);

        // SelectItem takes an index into the items just shown. The stored plant ids are polled
        // because they may be written after the call returns.
        presenter.SelectItem(items.FindIndex(i => i.Id == "site-2"), true);
        await Until(async () => (await app.Get<IFilterStorageService>().GetSelectedPlantIds()).SequenceEqual(new[] { "plant-2" }));
        await routeList.Populate();
        Assert.Equal(new[] { "Evening round" }, Listed());
        // Pause balances the Resume call made when the filter screen opened.
        presenter.Pause();
    }
}
