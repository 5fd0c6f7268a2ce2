using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J7: download routes as the routes screen does: instances, rewalkable templates, hierarchy,
// alarms and sensor settings stored; SENT routes acknowledged; the overdue route closed on the
// server and dropped; asset images and additional files only when the download settings say so.
public class DownloadRoutesTests
{
    [Fact]
    public async Task DownloadStoresTheSeedRoutesAndFilesAsTheSettingsSay()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var settings = app.Get<IUserSettings>();
        await settings.SetDownloadAssetImages(false);
        await settings.SetDownloadAdditionalFiles(false);
        var (view, screen) = FakeView.Create<IRoutesView>();
        var presenter = new RouteListPresenter(view, FakeView.Create<IDownloadRoutesView>().View,
            FakeView.Create<IUploadControl>().View, FakeView.Create<IUploadView>().View);
        presenter.ConnectListeners();
        presenter.InitView();
        await presenter.Populate();

        await presenter.Download();

        Assert.Equal(new[] { "Dryer check", "Pump P-101 round" },
            screen.Last<List<RouteViewModel>>(nameof(IRoutesView.OnUpdateAllRoutes)).Select(r => r.Name));
        Assert.True(screen.Last<bool>(nameof(IRoutesView.OnSetRewalkRouteButtonVisible)));
        Assert.Equal("t-1", Assert.Single(await app.Get<ISQLiteRouteTemplatesRepository>().GetRewalkableRouteTemplatesFiltered("c-1")).Id);
        Assert.Equal(8, (await app.Get<ISQLiteRoutePointRepository>().GetRoutePointIds("r-1")).Count);
        var point = await app.Get<ISQLiteHierarchyRepository>().GetNodeById(Seed.PtNum, "r-1");
        Assert.Equal(("Bearing temperature", Seed.Floc1), (point.Name, point.FunctionalLocationId));
        Assert.Equal(90, (await app.Get<ISQLiteAlarmThresholdRepository>().GetById(Seed.PtNum, "r-1")).OuterHigh);
        Assert.Equal(2560, (await app.Get<ISQLiteSensorSettingsRepository>().GetByPointId(Seed.PtVel, "r-1")).SampleRate);
        // r-1 (SENT) acknowledged; the overdue r-3 (a newer r-2 of its template exists) closed
        // with nothing collected and removed from the device.
        Assert.Equal(new[] { "RECEIVED", "RECEIVED", "START" }, app.Backend.Data.Instances.Take(3).Select(i => i.Status));
        Assert.Null(await app.Get<ISQLiteRoutesRepository>().GetRouteById(new RouteId("r-3")));
        var files = app.Get<IFileService>();
        Assert.Null(await files.LocalAssetImage(Seed.Asset1));
        Assert.Empty(await files.GetFileInfos(Seed.PtNum));

        await settings.SetDownloadAssetImages(true);
        await settings.SetDownloadAdditionalFiles(true);
        await presenter.Download();

        var image = await files.LocalAssetImage(Seed.Asset1);
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "files", "pump.png")), image.ImageData);
        Assert.True(image.MetaData.MeasurementLocations.ContainsKey(Seed.PtAcc));
        var manual = Assert.Single(await files.GetFileInfos(Seed.PtNum));
        Assert.True(files.ExistsLocally(manual));
    }
}
