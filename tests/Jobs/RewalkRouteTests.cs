using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services.RouteTemplates;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// The rewalked route's upload, which the screen test (Screens/DialogScreenTests) does not take: a route made on
// the device from a rewalkable template, once walked and completed, is posted as a new instance.
public class RewalkRouteTests
{
    [Fact]
    public async Task RewalkedRouteIsPostedAsANewInstance()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        await app.Get<IRoutesSyncService>().PerformDownload(_ => { }, _ => { });
        // As the rewalk screen's pick makes it.
        var routeId = (await app.Get<IRouteTemplateService>().CreateRouteInstance("t-1", DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds())).Id;
        var routes = app.Get<ISQLiteRoutesRepository>();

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
