using Android.App;
using Android.Widget;
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.CustomViewComponents;
using Google.Android.Material.BottomNavigation;
using Microsoft.Maui.Networking;

namespace BrilaNor.Tests.Screens;

// The routes tab's jobs on the host: download, the list, a route's locations, the
// numeric, single- and multi-choice points and the upload.
public class RouteJobsScreenTests
{
    /// <summary>The point of TestData's route on its page, opened from the tabs of the stored user.</summary>
    static async Task<TestApp> OnPoint(string point)
    {
        var app = await OnHost.RoutesTab();
        await OnHost.OpenRoute("Morning round");
        await OnHost.TapRow("fl_list", "Pump station");
        await OnHost.TapRow("recycler_view", point);
        await OnHost.Until<PointsActivity>();
        await Loaded(point);
        return app;
    }

    /// <summary>Waits until the points page shows the point, loaded (it blocks navigation while it loads).</summary>
    static Task Loaded(string point) => Wait.Until(() =>
        OnHost.View<TextView>("pointNameText")?.Text == point && OnHost.View<Android.Views.View>("doneButton").Enabled);

    static Task<T> Stored<T>(TestApp app, string point) where T : class, IMeasurement =>
        app.Get<IMeasurementService>().GetLatestMeasurementByPointId<T>(point, TestData.RouteId);

    [Fact]
    public async Task DownloadListsTheUsersRoutesAndStoresTheFilesTheSettingsAskFor()
    {
        // Asset images switched off in the download settings; additional files stay on.
        var app = await OnHost.Downloaded(app => app.Get<IUserSettings>().SetDownloadAssetImages(false));
        Assert.Contains("Dryer check\n  Due by ", OnHost.Screen);
        Assert.Contains("Pump P-101 round\n  Due by ", OnHost.Screen);
        Assert.Contains("(Rewalk route)", OnHost.Screen);
        // Not listed: another user's route, and the overdue one, closed on the server.
        Assert.DoesNotContain("Packing line check", OnHost.Screen);
        Assert.DoesNotContain("(overdue)", OnHost.Screen);

        // Received: the new route acknowledged, the overdue one (its template has a newer route) closed as it stands.
        var statuses = app.Backend.Store.RouteStatuses.Select(s => (s.RouteID, s.Status)).ToList();
        Assert.Contains(("r-1", ApiRouteStatus.RECEIVED), statuses);
        Assert.Contains(("r-3", ApiRouteStatus.START), statuses);
        Assert.DoesNotContain(statuses, s => s.RouteID == "r-4");
        var files = app.Get<IFileService>();
        Assert.Null(await files.LocalAssetImage(Seed.Asset1));
        Assert.True(files.ExistsLocally(Assert.Single(await files.GetFileInfos(Seed.PtLube))));
    }

    [Fact]
    public async Task OverdueRouteShowsItsDateInRedAndAFilterFillsTheFilterIcon()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        var due = DateTimeOffset.UtcNow.AddDays(-2);
        await TestData.Route(app, due.ToUnixTimeMilliseconds());
        await TestApp.NewStart();
        await OnHost.LaunchToTabs();
        await OnHost.Shows("Overdue " + due.LocalDateTime.ToString("d MMM yyyy"), "Morning round");
        var date = await OnHost.InRow<TextView>("recyclerView", "Morning round", "routeDueDate");
        Assert.Equal(Foundation.Colors.Danger600.ToArgb(), date.CurrentTextColor);
        Assert.Equal("filter_button", OnHost.Drawable("action_filter"));

        // The plant picked in the filter (as the filter screen stores it): the route stays, the icon fills.
        var filter = app.Get<IFilterStorageService>();
        var items = await filter.GetAllFilterItems();
        items.Single(i => i.Id == TestData.PlantId).Selected = true;
        await filter.UpdateFilterItems(TestData.CompanyId, items);
        OnHost.Back();
        Host.Launch(typeof(InitialActivity));
        await OnHost.Until<MainActivity>();
        await Wait.Until(() => OnHost.Drawable("action_filter") == "filter_button_filled");
        await OnHost.Shows("Morning round");
    }

    [Fact]
    public async Task AValueOnARoutesLocationSendsTheRouteInProgress()
    {
        var app = await OnHost.Downloaded();
        await OnHost.OpenRoute("Dryer check");
        Assert.Contains("Nordvik Mill / PM3 Paper Machine\n  Drying section", OnHost.Screen);
        await OnHost.TapRow("fl_list", "Drying section");
        await OnHost.Shows("Dryer fan F-201");
        Assert.DoesNotContain("Refiner pump P-101", OnHost.Screen);
        Assert.Null(app.Backend.Store.RouteStatuses.FirstOrDefault(s => s.RouteID == "r-2"));

        await OnHost.TapRow("recycler_view", "Fan motor current");
        await OnHost.Until<PointsActivity>();
        await Loaded("Fan motor current");
        OnHost.Type("fragment_numeric_point_text_input_edit_hint", "24");
        OnHost.Done("fragment_numeric_point_text_input_edit_hint");
        await Wait.Until(() => app.Backend.Store.RouteStatuses.Any(s => (s.RouteID, s.Status) == ("r-2", ApiRouteStatus.IN_PROGRESS)));
    }

    [Fact]
    public async Task NumericValueInTheDangerWindowShowsTheRedTriangleAndIsStored()
    {
        var app = await OnPoint("Bearing temperature");
        OnHost.Type("fragment_numeric_point_text_input_edit_hint", "4.5");
        OnHost.Done("fragment_numeric_point_text_input_edit_hint");
        await Wait.Until(() => OnHost.Drawable("fragment_numeric_point_mobile_alarm_icon") == "return_red_triangle");
        Assert.Equal(Android.Views.ViewStates.Visible, OnHost.View<ImageView>("fragment_numeric_point_mobile_alarm_icon").Visibility);
        Assert.Contains("[4.5]", OnHost.Screen);
        var stored = await Stored<INumericValueMeasurement>(app, TestData.NumericPointId);
        Assert.Equal((4.5, "mm/s", AlarmStatus.DANGER), (stored.Value, stored.Unit, stored.MeasurementAlarmStatus));
    }

    [Fact]
    public async Task SingleChoiceBadShowsTheDangerInstructionAndIsStored()
    {
        var app = await OnPoint("Belt condition");
        await OnHost.Shows("Good");
        OnHost.TapText("fragment_point_single_choice_options", "Bad");
        await OnHost.Shows("Stop the belt");
        await Wait.Until(async () => (await Stored<ISingleChoiceMeasurement>(app, TestData.SingleChoicePointId))?.Answer == "Bad");
        Assert.Equal(AlarmStatus.DANGER, (await Stored<ISingleChoiceMeasurement>(app, TestData.SingleChoicePointId)).MeasurementAlarmStatus);
    }

    [Fact]
    public async Task MultiChoiceLeakAndHeatAreStoredTogetherWithTheLeakInstruction()
    {
        var app = await OnPoint("Findings");
        await OnHost.Shows("[ ] Heat");
        OnHost.TapText("fragment_point_multiple_choice_options", "Heat");
        OnHost.TapText("fragment_point_multiple_choice_options", "Leak");
        await OnHost.Shows("Tighten the seal", "[x] Leak\n  [x] Heat");
        await Wait.Until(async () => (await Stored<IMultiChoiceMeasurement>(app, TestData.MultiChoicePointId))?.Answers.Length == 2);
        var stored = await Stored<IMultiChoiceMeasurement>(app, TestData.MultiChoicePointId);
        Assert.Equal(new[] { "Heat", "Leak" }, stored.Answers.Order());
        Assert.Equal(AlarmStatus.ALERT, stored.MeasurementAlarmStatus);
    }

    [Fact]
    public async Task UploadButtonSendsWhatWasCollectedAndTheRouteStatuses()
    {
        var app = await OnHost.Downloaded();
        // Walked (stored on the device as the point, note, asset and QR screens store it) while the
        // pump round is open: the round finished with two values and a note, the fan out of service,
        // its code linked offline; then back to the list.
        await OnHost.OpenRoute("Pump P-101 round");
        var measurements = app.Get<IMeasurementService>();
        var alarms = app.Get<IAlarmService>();
        await measurements.SetNumericMeasurement(Seed.PtNum, "r-1", 71, "C", await alarms.CalculateAlarmStatus(Seed.PtNum, "r-1", 71));
        await measurements.SaveSingleChoice(Seed.PtSingle, new RouteId("r-1"), "Empty", await alarms.GetAlarmStatusByAnswer(Seed.PtSingle, "r-1", "Empty"));
        await app.Get<ISQLiteMetadataRepository>().AddOrUpdate(new MetaData("r-1", Seed.PtSingle, MetaDataType.Note) { Note = "Sight glass dry" });
        await app.Get<IRoutesService>().ForceCompleteRoute("r-1");
        await app.Get<IComplianceService>().SaveCompliance(new List<string> { Seed.Asset2 }, ComplianceStatus.NOT_OPERATING, "r-2");
        Connectivity.NetworkAccess = NetworkAccess.None;
        try { await app.Get<ICustomNodeIdService>().SetCustomNodeId(Seed.Asset2, "QR-F201"); }
        finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }

        OnHost.Back();
        await Wait.Until(() => OnHost.View<CircularProgressAndroid>("uploadButton") is { Enabled: true, ButtonState: SyncButtonState.SyncButtonStateInitial });
        OnHost.Tap("uploadButton");

        var store = app.Backend.Store;
        await Wait.Until(() => store.RouteStatuses.Any(s => (s.RouteID, s.Status) == ("r-2", ApiRouteStatus.COMPLETED)) && store.Measurements.Count == 4 && store.QRCodes.Any());
        var posted = store.Measurements.ToDictionary(m => (m.PointID, m.MeasurementType));
        Assert.Equal((71.0, "r-1"), (posted[(Seed.PtNum, "numeric")].NumericData.Value, posted[(Seed.PtNum, "numeric")].Tags.RouteId));
        Assert.Equal("Empty", posted[(Seed.PtSingle, "single_choice")].SingleChoiceData.Answer);
        Assert.Equal("Sight glass dry", posted[(Seed.PtSingle, "note")].Note);
        Assert.Equal(ComplianceStatus.NOT_OPERATING, posted[(Seed.Asset2, "missing_data")].MissingData.Reason);
        Assert.Contains(store.RouteStatuses, s => (s.RouteID, s.Status) == ("r-1", ApiRouteStatus.PARTIALLY_COMPLETED));
        Assert.Equal((Seed.Asset2, "QR-F201"), store.QRCodes.Select(q => (q.AssetId, q.QRCode)).Single());
        await Wait.Until(async () => (await app.Get<ISQLiteMeasurementRepository>().GetAllUnsynced()).Count() == 0);
    }
}

// The route list shows the next developer message once per app run. Runs first in the process
// (FirstRunFirst), so its route list is the run's first, as after a launch.
public class DeveloperMessageTests
{
    [Fact]
    public async Task RouteListShowsTheMessageForTheDevicesAndroidOncePerRun()
    {
        // The device runs Android 7: the app has a message for it.
        Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.N;
        try
        {
            var app = await TestApp.StartAsync();
            await TestData.SignedInUser(app);
            await TestApp.NewStart();
            await OnHost.LaunchToTabs();
            await OnHost.Shows("Upgrade Android", "Future versions of BrilaNor will require Android O or newer.");
            OnHost.Press(Android.Content.DialogButtonType.Neutral);
            Assert.Empty(Host.Dialogs);
            // Closed, it is stored as not to be shown again.
            await Wait.Until(async () => await app.Get<IDeveloperMessageRepository>().GetNextMessage() == null);

            // Another route list in the same run: the hierarchy tab and back.
            await OnHost.SelectTab("tab_hierarchy");
            await OnHost.SelectTab("tab_routes");
            await OnHost.Shows("No ongoing routes");
            Host.Idle();
            Assert.Empty(Host.Dialogs);
        }
        finally
        {
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Tiramisu;
        }
    }
}
