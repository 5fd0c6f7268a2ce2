using Android.App;
using Android.Content;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.RouteTemplates;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.OnBoarding;
using BrilaNor.XNative.Droid.Activities.Routes;

namespace BrilaNor.Tests.Screens;

// The jobs whose screens end in a dialog's button or list item, and the tab shell around them:
// the login-expired prompt, what's new, rewalk and deleting a route.
public class DialogScreenTests
{
    /// <summary>Waits until the route's row is no longer dimmed (a route opens once no download or upload runs).</summary>
    static Task RouteEnabled(string route) => Wait.Until(() => OnHost.View<AndroidX.RecyclerView.Widget.RecyclerView>("recyclerView").Holders
        .Any(h => Host.Texts(h.ItemView).Contains(route) && h.ItemView.FindViewById<Android.Views.View>(OnHost.Id("routeName")).Alpha == 1));

    // The first start on the tabs shows what's new, page by page, once.
    [Fact]
    public async Task WhatsNewShowsItsPagesOnceAndGotItCloses()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestApp.NewStart();
        Host.Launch(typeof(InitialActivity));
        await OnHost.Until<OnBoardingActivity>();
        await OnHost.Shows("Create assets\n  Add assets to your hierarchy from the app.");
        Assert.Contains("Next", OnHost.Screen);

        OnHost.Tap("ContinueOnBoardingButton");
        await OnHost.Shows("Scan QR codes\n  Link a QR code to an asset to find it quickly.");
        Assert.DoesNotContain("Create assets", OnHost.Screen);
        Assert.Contains("Got it", OnHost.Screen);
        OnHost.Tap("ContinueOnBoardingButton");
        await OnHost.Until<MainActivity>();
        await OnHost.Shows("No ongoing routes");
        await OnHost.RoutesLoaded();

        await TestApp.NewStart();
        Host.Launch(typeof(InitialActivity));
        await OnHost.Until<MainActivity>();
        Assert.DoesNotContain(Host.Activities, a => a is OnBoardingActivity);
    }

    // A week after the last sign-in the tabs show the login-expired banner; its Log in asks for
    // the password, and the sign-in it does removes the banner.
    [Fact]
    public async Task LoginExpiredBannersLogInRefreshesTheSession()
    {
        var app = await OnHost.Downloaded();
        await OnHost.RoutesLoaded();
        // A week later, the app started again.
        await app.Get<ISQLiteSettingsRepository>().UpdateRefreshTokenTimestamp(SyncSteps.Email, DateTime.UtcNow.AddDays(-7));
        await TestApp.NewStart();
        Host.Launch(typeof(InitialActivity));
        await OnHost.Until<MainActivity>();
        await OnHost.Shows("Login expired\n  (Log in)");

        OnHost.Tap("alert_banner_button");
        await OnHost.Shows("The session of " + SyncSteps.Email + " has expired.");
        OnHost.TypeInDialog(SyncSteps.Password);
        OnHost.Press(DialogButtonType.Positive);
        await Wait.Until(() => !OnHost.Screen.Contains("Login expired") && !OnHost.Screen.Contains("Logging in"));
        Assert.Empty(Host.Dialogs);
        Assert.False(await app.Get<BrilaNor.Core.Services.ISessionUserService>().HasActiveUserRefreshTokenExpired());
    }

    // The routes list's Rewalk route lists the downloaded templates; the confirmed pick
    // creates a route of the template on the device and opens its locations.
    [Fact]
    public async Task RewalkOfADownloadedTemplateOpensTheNewRoutesLocations()
    {
        var app = await OnHost.Downloaded();
        await OnHost.RoutesLoaded();
        await OnHost.Shows("Rewalk route");
        OnHost.Tap("rewalkRoutesButton");

        await OnHost.TapRow("recyclerChild", "Pump P-101 round");
        await OnHost.Shows("Rewalk route\n    Cancel");
        await OnHost.Pick("Rewalk route");
        await OnHost.Shows("Pulp preparation");
        var routes = await app.Get<ISQLiteRoutesRepository>().GetAllRoutes();
        var rewalk = Assert.Single(routes, r => r.IsLocallyCreated);
        Assert.Equal("t-1", rewalk.ExternalTaskID);
        Assert.Equal(8, (await app.Get<ISQLiteRoutePointRepository>().GetRoutePointIds(rewalk.Id)).Count);
    }

    // A long press on a route made on the device asks before it deletes it; a downloaded
    // route is not deleted.
    [Fact]
    public async Task LongPressDeletesALocallyMadeRouteOnceConfirmed()
    {
        Route local = null;
        var app = await OnHost.RoutesTab(async app =>
        {
            await app.Get<ISQLiteRouteTemplatesRepository>().AddTemplate(new SQLiteRouteTemplate { Id = TestData.TemplateId, Name = "Night shift round" }, true);
            local = await app.Get<IRouteTemplateService>().CreateRouteInstance(TestData.TemplateId, DateTimeOffset.UtcNow.AddDays(2).ToUnixTimeMilliseconds());
        });
        await OnHost.RoutesLoaded();

        await OnHost.LongPressRow("recyclerView", "Morning round");
        Assert.Empty(Host.Dialogs);
        await OnHost.LongPressRow("recyclerView", "Night shift round");
        await OnHost.Shows("Do you want to delete the route Night shift round?");
        OnHost.Press(DialogButtonType.Positive);
        await Wait.Until(async () => await app.Get<ISQLiteRoutesRepository>().GetRouteById(new RouteId(local.Id)) == null);
        // The list as it loads again (after a route opened and closed) holds only the other route.
        await OnHost.TapRow("recyclerView", "Morning round");
        await OnHost.Shows("Pump station");
        OnHost.Back();
        await OnHost.RoutesLoaded();
        await OnHost.Shows("Morning round");
        Assert.DoesNotContain("Night shift round", OnHost.Screen);
    }

    // A location lists its asset with the point cards; a card opens its point, and the
    // location's menu leads to the compliance screen of the category picked.
    [Fact]
    public async Task LocationListsItsAssetsPointsAndItsMenuPicksACompliance()
    {
        var app = await OnHost.RoutesTab();
        await OnHost.RoutesLoaded();
        await OnHost.OpenRoute("Morning round");
        await OnHost.TapRow("fl_list", "Pump station");
        await OnHost.Shows("Pump 1");
        Assert.Contains("Bearing temperature", OnHost.Screen);
        Assert.Contains("Findings", OnHost.Screen);

        await OnHost.TapRow("recycler_view", "Belt condition");
        await OnHost.Until<PointsActivity>();
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("pointNameText")?.Text == "Belt condition");
        OnHost.Back();
        await OnHost.Until<MainActivity>();

        OnHost.Menu("main_menu_toolbar_button_more");
        await OnHost.Shows("Not monitored\n    Out of service");
        await OnHost.Pick("Out of service");
        await OnHost.Shows("Under maintenance");
        Assert.Empty(Host.Dialogs);
        var compliance = app.Get<ISetCompliancePayload>();
        Assert.Equal(TestData.AssetId, Assert.Single(compliance.AssetIds));
    }

    // The collected data of a measurement location, one row a point; Delete, confirmed,
    // removes it and returns to the point.
    [Fact]
    public async Task CollectedDataOfALocationShowsItsRowsAndDeleteRemovesThem()
    {
        var app = await OnHost.Downloaded();
        await OnHost.RoutesLoaded();
        var measurements = app.Get<BrilaNor.Core.Services.Measurements.IMeasurementService>();
        await measurements.SaveMeasurement(await measurements.CreateMeasurement(Seed.PtVel, "r-1", 6.2, 1480, MeasurementType.Velocity, null, null, "QC-7", false));
        await measurements.SaveMeasurement(await measurements.CreateTemperatureMeasurement(Seed.PtTemp, "r-1", 52.5, "QC-7"));

        await RouteEnabled("Pump P-101 round");
        await OnHost.TapRow("recyclerView", "Pump P-101 round");
        // The locations take taps once loaded: tapped until the location's assets show.
        await OnHost.Shows("Pulp preparation");
        await Wait.Until(() =>
        {
            if (OnHost.Screen.Contains("Motor DE")) return true;
            Host.Run(() => OnHost.View<AndroidX.RecyclerView.Widget.RecyclerView>("fl_list")?.Holders.FirstOrDefault(h => Host.Texts(h.ItemView).Contains("Pulp preparation"))?.ItemView.PerformClick());
            return false;
        });
        await OnHost.TapRow("recycler_view", "Motor DE");
        await OnHost.Until<PointsActivity>();
        await Wait.Until(() => OnHost.View<Android.Views.View>("btnPointsData")?.Visibility == Android.Views.ViewStates.Visible);
        OnHost.Tap("btnPointsData");
        await OnHost.Until<CollectedDataActivity>();
        await OnHost.Shows("6.2 mm/s");
        await OnHost.Shows("52.5 °C");

        OnHost.Tap("deleteButton");
        await OnHost.Shows("Do you want to delete the collected data?");
        OnHost.Press(DialogButtonType.Positive);
        await OnHost.Until<PointsActivity>();
        Assert.False(await app.Get<ISQLiteMeasurementRepository>().HasMeasurements("r-1"));
        // Back on the point, with no sensor connected to measure again.
        await OnHost.Shows("Device not connected");
        Host.Run(() => Assert.True(Android.Widget.PopupWindow.Shown.Single().ContentView.FindViewById<Android.Views.View>(OnHost.Id("popup_cancel_button")).PerformClick()));
        await Wait.Until(() => !OnHost.Screen.Contains("Device not connected"));
        OnHost.Back();
        await OnHost.Until<MainActivity>();
    }

    // The point's metadata sheet: a note typed and saved, a photo taken, a clip recorded,
    // each counted on the sheet.
    [Fact]
    public async Task MetadataSheetTakesANoteAPhotoAndAnAudioClip()
    {
        var app = await OnHost.RoutesTab();
        await OnHost.RoutesLoaded();
        await OnHost.OpenRoute("Morning round");
        await OnHost.TapRow("fl_list", "Pump station");
        await OnHost.TapRow("recycler_view", "Findings");
        await OnHost.Until<PointsActivity>();
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("pointNameText")?.Text == "Findings");

        OnHost.Tap("noteButton");
        await Wait.Until(() => OnHost.View<Android.Views.View>("add_note_button") != null);
        OnHost.Tap("add_note_button");
        OnHost.Type("note_edit_text", "Guard bolt missing");
        OnHost.Tap("save_new_note_button");
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("note_count").Text == "1");
        await OnHost.Shows("Guard bolt missing");

        OnHost.Tap("photo_button");
        await Wait.Until(() => OnHost.View<Android.Views.View>("btn_photo_button") != null);
        OnHost.Tap("btn_photo_button");
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("photo_count").Text == "1");

        OnHost.Tap("audio_button");
        await Wait.Until(() => OnHost.View<Android.Views.View>("record_switch_button") != null);
        OnHost.Tap("record_switch_button");
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("audio_recording_duration").Text == "00:01");
        OnHost.Tap("record_switch_button");
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("audio_count").Text == "1");

        var counts = await app.Get<BrilaNor.Core.Services.MetaData.IMetaDataService>().GetCounts(TestData.MultiChoicePointId, TestData.RouteId);
        Assert.Equal((1, 1, 1), (counts[MetaDataType.Note], counts[MetaDataType.Photo], counts[MetaDataType.Audio]));
        // The photo and the clip are files of the app's own folder (its documents), not shared ones.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("BRILANOR_APPDATA"), "Objects")).Length);
    }
}
