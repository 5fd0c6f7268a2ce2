using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;
using static BrilaNor.Tests.Support.SyncSteps;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J29: ad hoc collections saved offline in the hierarchy are uploaded when the main app starts and
// when the network comes back.
public class AdHocUploadTests
{
    /// <summary>
    /// Collects the asset's first point on the hierarchy tab as J28 does (asset page, collect,
    /// measure, summary, save); returns the ad hoc route id.
    /// </summary>
    private static async Task<string> Collect(TestApp app, string assetId, double value)
    {
        app.Get<IHierarchyAssetPayload>().Populate(assetId);
        var (assetView, assetScreen) = FakeView.Create<IHierarchyAssetView>();
        var asset = new HierarchyAssetPresenter(assetView);
        await asset.Populate();
        asset.OnCollectDataButtonTapped();
        await Until(() => assetScreen.Of(nameof(IHierarchyAssetView.NavigateToMeasurementView)).Count == 1);
        var points = app.Get<IPointsPagePayload>();
        var alarm = await app.Get<IAlarmService>().CalculateAlarmStatus(points.PointId, points.RouteId, value);
        await app.Get<IMeasurementService>().SetNumericMeasurement(points.PointId, points.RouteId, value, "C", alarm);
        var (summaryView, summaryScreen) = FakeView.Create<IHierarchySummaryView>();
        new HierarchySummaryPresenter(summaryView).OnSaveTapped();
        await Until(() => summaryScreen.Calls.Any());
        return points.RouteId;
    }

    [Fact]
    public async Task SavedOfflineCollectionsGoUpOnStartAndWhenTheNetworkReturns()
    {
        var app = await TestApp.StartWithBackendAsync();
        Assert.True(await app.Get<IAuthService>().Login(Email, Password));
        await app.Get<IPlantDownloader>().FetchPlants("c-1");
        await app.Get<ISQLiteAdHocRouteHierarchyRepository>().SetSelectedPlant("c-1", "p-1");
        Assert.True(await app.Get<IAssetsDownloader>().DownloadAssetsForPlant("p-1"));
        var routes = app.Get<ISQLiteRoutesRepository>();
        var posted = () => app.Backend.Store.Measurements.Where(m => m.Tags.BrilaNorCollectionType == "adhoc").Select(m => m.NumericData.Value).ToList();

        Connectivity.NetworkAccess = NetworkAccess.None;
        try
        {
            // Saved before the main app has started: stays on the device until the start.
            var first = await Collect(app, Seed.Asset1, 64);
            // The network's return before the start schedules no upload: nothing to wait for.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Assert.Empty(posted());
            Assert.Equal(new[] { first }, await routes.GetAllUnsyncedAdHocRouteIds());
            app.Get<IMainAppStart>().SetStarted();
            await Until(() => posted().Count == 1);
            await Until(() => !app.Get<IAdHocRouteUploadService>().IsUploading);
            Assert.Empty(await routes.GetAllUnsyncedAdHocRouteIds());
            var pump = app.Backend.Store.Measurements.Single();
            Assert.Equal((Seed.PtNum, 64.0, "adhoc"), (pump.PointID, pump.NumericData.Value, pump.Tags.BrilaNorCollectionType));

            // Saved offline after the start: goes up once the network is back.
            Connectivity.NetworkAccess = NetworkAccess.None;
            await Collect(app, Seed.Asset2, 29);
            Assert.Single(await routes.GetAllUnsyncedAdHocRouteIds());
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            await Until(() => posted().Count == 2);
            await Until(() => !app.Get<IAdHocRouteUploadService>().IsUploading);
            Assert.Empty(await routes.GetAllUnsyncedAdHocRouteIds());
            Assert.Empty(await app.Get<ISQLiteMeasurementRepository>().GetAllUnsynced());
            var fan = app.Backend.Store.Measurements.Last();
            Assert.Equal((Seed.PtCurrent, 29.0, null), (fan.PointID, fan.NumericData.Value, fan.Tags.RouteId));
        }
        finally
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        }
    }
}
