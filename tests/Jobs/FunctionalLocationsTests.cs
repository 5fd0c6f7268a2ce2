using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J9: open a route, pick a functional location; the route is marked opened on the device.
public class FunctionalLocationsTests
{
    [Fact]
    public async Task OpeningTheRouteListsItsLocationAndTheTapOpensIt()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        var (view, screen) = FakeView.Create<IFunctionalLocationsView>();
        var presenter = new FLSelectionListPresenter(view, TestData.RouteId, "Morning round");
        presenter.InitView();
        presenter.ConnectListeners();

        await presenter.LoadFunctionalLocations();
        presenter.FunctionalLocationTapped(0);

        var floc = Assert.Single(screen.Last<List<FunctionalLocationViewModel>>(nameof(IFunctionalLocationsView.OnFunctionalLocationsUpdated)));
        Assert.Equal(("Pump station", "Site / Plant"), (floc.Name, floc.Breadcrumbs));
        Assert.False(screen.Last<bool>(nameof(IFunctionalLocationsView.OnSetSyncButtonVisible)));
        Assert.Single(screen.Of(nameof(IFunctionalLocationsView.OnNavigateToFunctionalLocation)));
        var payload = app.Get<IAssetsAndPointsPayload>();
        Assert.Equal((TestData.FlocId, TestData.RouteId), (payload.FlocId, payload.RouteId));
        Assert.False((await app.Get<BrilaNor.Core.SQLite.ISQLiteRoutesRepository>().GetRouteById(new BrilaNor.Core.SQLite.RouteId(TestData.RouteId))).IsNew);
    }
}
