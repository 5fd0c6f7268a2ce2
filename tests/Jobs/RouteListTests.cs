using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J8: the route list shows a route's status and due date (overdue: in the danger colour), and the
// filter button without its badge while no filter is set.
public class RouteListTests
{
    [Fact]
    public async Task OverdueRouteShowsItsStatusAndDueDateAndNoFilterBadge()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        // A day overdue: still listed (routes three days overdue are dropped).
        var due = DateTimeOffset.UtcNow.AddDays(-1);
        await TestData.Route(app, due.ToUnixTimeMilliseconds());
        var (view, screen) = FakeView.Create<IRoutesView>();
        var presenter = new RouteListPresenter(view, FakeView.Create<IDownloadRoutesView>().View,
            FakeView.Create<IUploadControl>().View, FakeView.Create<IUploadView>().View);

        await presenter.Populate();

        var route = Assert.Single(screen.Last<List<RouteViewModel>>(nameof(IRoutesView.OnUpdateAllRoutes)));
        Assert.Equal(("Morning round", TK.Routes.Overdue.Key), (route.Name, route.Status.Key));
        Assert.Equal((due.LocalDateTime.ToString("d MMM yyyy"), Foundation.Colors.Danger600), (route.DueDateText, route.DueDateTextColor));
        Assert.True(screen.Last<bool>(nameof(IRoutesView.OnUpdateFilterStatus)));
    }
}
