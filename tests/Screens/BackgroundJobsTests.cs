/*
 * Tests the background work that starts once the app reaches its tabs on the host: uploading ad
 * hoc collections, the minimum-version gate at login, and uploading the app's own logs. Each test
 * starts a TestApp against the in-process backend and then polls the backend's store with
 * Wait.Until until the expected upload arrives. Connectivity.NetworkAccess is static state shared
 * across tests, so any test that goes offline restores it in a finally block.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Login;
using Foundation;
using Microsoft.Maui.Networking;

namespace BrilaNor.Tests.Screens;

// The jobs without a screen of their own, joined to the app's start on the host: the ad hoc upload,
// the app-version check and the upload of the app's own logs.
public class BackgroundJobsTests
{
    /// <summary>An ad hoc collection of one value, saved as the hierarchy's summary saves it.</summary>
    static async Task SavedAdHoc(TestApp app, string routeId, string point, double value, string unit)
    {
        // Writes the route, then its measurement, then marks the route saved. The route only
        // counts as an unsynced ad hoc route once SetAdHocRouteSaved has run, as the later check
        // of GetAllUnsyncedAdHocRouteIds relies on.
        var routes = app.Get<ISQLiteRoutesRepository>();
        // The ad hoc template id together with IsAdHoc marks this route as an ad hoc collection.
        // Created is the current time in Unix milliseconds.
        await routes.AddOrUpdate(new Route
        {
            Id = routeId, Name = "adhoc route", TemplateId = HierarchyAssetPresenter.AdHocRouteTemplateId, IsAdHoc = true,
            Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        });
        // The unit is passed through unchanged, and the test later checks it on the server's copy.
        await app.Get<IMeasurementService>().SetNumericMeasurement(point, routeId, value, unit, AlarmStatus.GOOD);
        await routes.SetAdHocRouteSaved(routeId);
    }

    [Fact]
    public async Task AdHocCollectionsSavedOfflineGoUpAtTheAppsStartAndWhenTheNetworkReturns()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var routes = app.Get<ISQLiteRoutesRepository>();
        // Re-reads the backend store on every call, so Wait.Until sees new uploads. It keeps only
        // measurements tagged "adhoc" and preserves their store order, so SequenceEqual also
        // checks the order they were uploaded in.
        List<double> Posted() => app.Backend.Store.Measurements.Where(m => m.Tags.BrilaNorCollectionType == "adhoc").Select(m => m.NumericData.Value).ToList();
        try
        {
            // Saved offline before the tabs open: the network's return alone sends nothing.
            Connectivity.NetworkAccess = NetworkAccess.None;
            await SavedAdHoc(app, "adhoc-pump", Seed.PtNum, 58, "C");
            // The network comes back before the tabs open, and nothing is posted: this return
            // alone does not start the upload.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Assert.Empty(Posted());

            await OnHost.LaunchToTabs();
            // Opening the tabs uploads the collection saved earlier, and exactly one value (58)
            // arrives.
            await Wait.Until(() => Posted().SequenceEqual(new[] { 58.0 }));
            // After a successful upload the local route is no longer listed as unsynced.
            await Wait.Until(async () => (await routes.GetAllUnsyncedAdHocRouteIds()).Count == 0);

            // Saved offline on the tabs: goes up once the network is back.
            Connectivity.NetworkAccess = NetworkAccess.None;
            await SavedAdHoc(app, "adhoc-fan", Seed.PtCurrent, 31, "A");
            // Saved while offline, so exactly this route waits for upload.
            Assert.Equal(new[] { "adhoc-fan" }, await routes.GetAllUnsyncedAdHocRouteIds());
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // The first upload stays in the store, so the list grows to 58 then 31.
            await Wait.Until(() => Posted().SequenceEqual(new[] { 58.0, 31.0 }));
            var fan = app.Backend.Store.Measurements.Last();
            // The uploaded fan reading keeps its point and unit, and carries no RouteId tag.
            Assert.Equal((Seed.PtCurrent, "A", null), (fan.PointID, fan.NumericData.Unit, fan.Tags.RouteId));
            await Wait.Until(async () => (await routes.GetAllUnsyncedAdHocRouteIds()).Count == 0);
        }
        finally
        {
            // Restores the static network state even if an assertion failed, so later tests are
            // not left offline.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        }
    }

    [Fact]
    public async Task MinimumAboveTheAppsVersionBlocksLoginAndLinksToTheStore()
    {
        var app = await TestApp.StartWithBackendAsync();
        var version = new Version(app.Get<IPlatformInfo>().AppVersion);
        var android = app.Backend.Data.AppVersion.android;
        // Raises the minimum version one minor step above the running app's version (for example
        // 3.4.x gives 3.5.0), which makes the running version unsupported.
        android.version.min = $"{version.Major}.{version.Minor + 1}.0";
        Host.Launch(typeof(InitialActivity));
        await OnHost.Until<LoginActivity>();
        await OnHost.Shows("This version of the app is no longer supported. Please update to continue.");
        // While the app is blocked, the login button is hidden and the user field is disabled.
        Assert.Equal(ViewStates.Gone, OnHost.View<View>("btnLogin").Visibility);
        Assert.False(OnHost.View<EditText>("userEditText").Enabled);

        OnHost.Tap("forceUpdateButton");
        // Locks on ExternalIntents before reading it. Single requires exactly one external intent,
        // and it must point at the store download URI.
        lock (Host.ExternalIntents) Assert.Equal(android.downloadUri, Host.ExternalIntents.Single().Data.ToString());
    }

    [Fact]
    public async Task TheSignInsLogReachesTheServerInTheBackground()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        await OnHost.LaunchToTabs();

        // One entry each 15 s round from the app's start.
        await Wait.Until(() => app.Backend.Store.Logs.Count > 0, 40);
        var log = app.Backend.Store.Logs[0];
        // The first log entry received is the sign-in entry, stamped with the static session id of
        // this run.
        Assert.Equal(("INFO", "User logged in", ILogger.AppSessionId), (log.LogLevel, log.Message, log.SessionId));
        Assert.Equal(app.Get<IPlatformInfo>().AppVersion, log.Device.AppVersion);
        var parameters = log.Params.ToDictionary(p => p.Name, p => p.Value);
        // The entry's parameters name the seed user and company.
        Assert.Equal(("u-1", "c-1"), (parameters["userId"], parameters["companyId"]));
    }
}
