using BrilaNor.Core.Gauges;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.SyncSteps;

namespace BrilaNor.Tests.Jobs;

// With images and files left out of the download, the asset page fetches the asset image (a
// measurement location's page shows it with that location's marker) and a point fetches its PDF
// when opened; the file is on disk and handed to the view to open.
public class AssetFilesTests
{
    [Fact]
    public async Task AssetImageWithMarkersAndAPointsPdfAreFetchedWhenShown()
    {
        var app = await TestApp.StartWithBackendAsync();
        Assert.True(await app.Get<IAuthService>().Login(Email, Password));
        // The More tab's download settings: neither images nor files with the routes.
        await app.Get<IUserSettings>().SetDownloadAssetImages(false);
        await app.Get<IUserSettings>().SetDownloadAdditionalFiles(false);
        await Download(app);
        using var http = new HttpClient();
        var png = await http.GetByteArrayAsync(app.Backend.BaseUrl + "/files/pump.png");
        var pdf = await http.GetByteArrayAsync(app.Backend.BaseUrl + "/files/manual.pdf");

        // The route's asset page shows the pump's image, and the motor's drive-end location page
        // shows it with that location's marker.
        var payload = app.Get<IPointsPagePayload>();
        payload.Populate(Seed.Floc1, "r-1");
        payload.GoToAsset(Seed.Asset1);
        var (assetView, assetScreen) = FakeView.Create<IAssetView>();
        await new AssetPresenter(assetView).InitView();
        Assert.Equal(png, assetScreen.Last<byte[]>(nameof(IAssetView.SetAssetImage)));
        payload.GoToPoint(Seed.PtAcc, Seed.Asset1);
        await new PointsPresenter(FakeView.Create<INodesView>().View).InitView();
        var (locationView, locationScreen) = FakeView.Create<IMeasurementLocationView>();
        var location = new MeasurementLocationPresenter(locationView, FakeView.Create<IPermission>().View,
            FakeView.Create<IGlobalLocationUtil>().View, FakeView.Create<IPermission>().View);
        await location.Init();
        location.Dispose();
        var shown = locationScreen.Of(nameof(INodeView.SetAssetImage)).Single();
        Assert.Equal(png, shown[0]);
        Assert.Equal((0.3, 0.45), (((XYCoordinate)shown[1]).X, ((XYCoordinate)shown[1]).Y));

        // The bearing temperature point: its manual is downloaded while the point opens, then
        // handed to the view to open.
        payload.GoToPoint(Seed.PtNum, Seed.Asset1);
        await new PointsPresenter(FakeView.Create<INodesView>().View).InitView();
        var (pointView, pointScreen) = FakeView.Create<INumericPointView>();
        var point = new NumericPointPresenter(pointView, new CoreCircularGauge(1), new CoreLevelGauge(1));
        await point.Init();
        Assert.Equal(new object[] { true, false }, pointScreen.Of(nameof(INodeView.OnDowloadingAdditionalFile)).Select(a => a[0]));
        Assert.Single(pointScreen.Of(nameof(INodeView.SetHasAdditionalFile)));
        point.OnAdditionalInformationTapped((_, _) => Assert.Fail("one file opens without a choice"));
        var file = pointScreen.Last<AdditionalFileVM>(nameof(INodeView.OnShowAdditionalFile));
        Assert.Equal(("pump-manual.pdf", true), (file.Title, file.IsPDF));
        Assert.Equal(pdf, await File.ReadAllBytesAsync(file.Path));
    }
}
