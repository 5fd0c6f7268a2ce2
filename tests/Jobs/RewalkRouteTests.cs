using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J24: rewalk a route: a new route from a downloaded rewalkable template, stored on the device
// with the template's points; once walked and completed, the upload posts it as a new instance.
public class RewalkRouteTests
{
    [Fact]
    public async Task RewalkedRouteIsStoredAndPostedAsANewInstance()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        await app.Get<IRoutesSyncService>().PerformDownload(_ => { }, _ => { });
        var (view, screen) = FakeView.Create<IRewalkRouteView>();
        var presenter = new RewalkRoutePresenter(view);

        await presenter.LoadRouteTemplates();
        var template = Assert.Single(screen.Last<List<RewalkableRouteViewModel>>(nameof(IRewalkRouteView.OnRewalkableRoutesUpdated)));
        Assert.Equal(("t-1", "Pump P-101 round"), (template.Id, template.Name));
        await presenter.RouteTemplateSelected(template.Id);

        var routeId = (string)screen.Of(nameof(IRewalkRouteView.OnNavigateToFunctionalLocationsView)).Single()[0];
        var routes = app.Get<ISQLiteRoutesRepository>();
        var route = await routes.GetRouteById(new RouteId(routeId));
        Assert.True(route.IsLocallyCreated);
        Assert.Equal("t-1", route.TemplateId);
        Assert.Equal(8, (await app.Get<ISQLiteRoutePointRepository>().GetRoutePointIds(routeId)).Count);

        // One point measured, then the route completed and uploaded as the upload button does.
        await app.Get<IMeasurementService>().SetNumericMeasurement(Seed.PtNum, routeId, 70, "C", AlarmStatus.GOOD);
        await app.Get<IRoutesService>().ForceCompleteRoute(routeId);
        var upload = app.Get<IUploadManager>();
        var finished = new TaskCompletionSource();
        upload.OnUploadFinished += () => finished.TrySetResult();
        Assert.True(upload.StartUpload());
        await finished.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var posted = Assert.Single(app.Backend.Store.RouteInstances);
        Assert.Equal((routeId, "t-1", "PARTIALLY_COMPLETED", 8), (posted.ID, posted.TemplateID, posted.Status, posted.NodeIds.Count));
        Assert.NotEqual(DateTime.MinValue, (await routes.GetRouteById(new RouteId(routeId))).SyncedAt);
    }
}
