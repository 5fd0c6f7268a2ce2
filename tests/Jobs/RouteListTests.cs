using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J8: the route list shows the stored routes with their due date and filter badge.
public class RouteListTests
{
    [Fact]
    public async Task StoredRouteIsListedOnTheOngoingTab()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        var (view, screen) = FakeView.Create<IRoutesView>();
        var presenter = new RouteListPresenter(view, FakeView.Create<IDownloadRoutesView>().View,
            FakeView.Create<IUploadControl>().View, FakeView.Create<IUploadView>().View);

        await presenter.Populate();

        var route = Assert.Single(screen.Last<List<RouteViewModel>>(nameof(IRoutesView.OnUpdateAllRoutes)));
        Assert.Equal("Morning round", route.Name);
        Assert.True(screen.Last<bool>(nameof(IRoutesView.OnUpdateFilterStatus)));
    }
}
