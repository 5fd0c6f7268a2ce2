/*
 * Tests the More tab on the host and the screens it opens: company choice, log out, download
 * settings, units, debug support and the legal pages. MoreTab stores a signed-in user, runs
 * optional setup, restarts the app and opens the More tab. Open and BackToMore move between
 * screens by waiting on the top screen's title. Most tests change a setting through the UI and
 * then check two things: the value stored behind a service, and the value shown again after
 * leaving the screen and opening it a second time.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Login;
using Sensor.Services;

namespace BrilaNor.Tests.Screens;

// The More tab on the host and the screens it opens: download settings, units,
// debug support, the legal pages.
public class MoreScreenTests
{
    /// <summary>The tabs for TestData's stored user (and what more puts on the device), on the More tab.</summary>
    static async Task<TestApp> MoreTab(Func<TestApp, Task> more = null)
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        // Setup runs before NewStart, so whatever it stores is already on the device when the app
        // starts again.
        if (more != null) await more(app);
        await TestApp.NewStart();
        await OnHost.LaunchToTabs();
        await OnHost.SelectTab("tab_more");
        // Waiting for the user's email confirms that the More tab has loaded.
        await OnHost.Shows(TestData.Email);
        return app;
    }

    /// <summary>Taps the More tab's row and waits for the screen it opens, by its title.</summary>
    static async Task Open(string row, string title)
    {
        await OnHost.TapRow("more_fragment_list", row);
        // Waits on the top screen's title rather than the row text, because the two can differ:
        // the "Measurement unit" row opens a screen titled "Units".
        await Wait.Until(() => OnHost.Top.Title == title);
    }

    /// <summary>Back to the More tab's list.</summary>
    static async Task BackToMore()
    {
        OnHost.Back();
        await Wait.Until(() => OnHost.Top.Title == "More");
    }

    [Fact]
    public async Task MoreTabShowsTheUserAndTheChosenCompanyAndLogOutLeadsToLogin()
    {
        // Stores one company the user has access to before the app starts, so that select company
        // can list it.
        await MoreTab(app => app.Get<ISQLiteHierarchyAccessRepository>().InsertOrReplace(new Action<IHierarchyAccess>[]
        {
            a => { a.NodeId = "company-7"; a.Name = "Fjord Paper"; a.NodeType = NodeType.Company; },
        }, false));
        // The stored user's name appears on the tab.
        Assert.Contains("Ina", OnHost.Screen);
        // The company row: its label and the selected company.
        Assert.Equal(new[] { "Company", "Company" }, Host.Texts(await OnHost.Row("more_fragment_list", "Company")));

        await OnHost.TapRow("more_fragment_list", "Company");
        await OnHost.Until<SelectCompanyActivity>();
        await OnHost.TapRow("companiesRecyclerView", "Fjord Paper");
        OnHost.Tap("selectCompaniesOkButton");
        // Confirming the choice returns to the main activity, where the row now shows the chosen
        // company.
        await OnHost.Until<MainActivity>();
        await OnHost.Shows("Fjord Paper");
        Assert.Equal(new[] { "Company", "Fjord Paper" }, Host.Texts(await OnHost.Row("more_fragment_list", "Company")));

        await OnHost.TapRow("more_fragment_list", "Log out");
        await OnHost.Shows("Log out?");
        OnHost.Press(DialogButtonType.Positive);
        await OnHost.Until<LoginActivity>();
        // Confirmed log out leads to login and removes the main activity.
        Assert.DoesNotContain(Host.Activities, a => a is MainActivity);
    }

    [Fact]
    public async Task AdditionalFilesSwitchedOffIsStoredAndShownOnTheNextVisit()
    {
        var app = await MoreTab();
        await Open("Download settings", "Download settings");
        const string list = "download_settings_fragment_recyclerview";
        var row = await OnHost.Row(list, "Additional files");
        // Host.Texts renders a switch as "[x] " when on and "[ ] " when off.
        Assert.Equal(new[] { "Additional files", "[x] " }, Host.Texts(row));
        // The switch in the row, not the row itself, changes the setting.
        Host.Run(() => row.FindViewById<Switch>(OnHost.Id("downloadSettingsRowSwitch")).PerformClick());
        // The stored setting is polled for because it changes some time after the click.
        await Wait.Until(async () => !await app.Get<IUserSettings>().GetDownloadAdditionalFiles());

        await BackToMore();
        await Open("Download settings", "Download settings");
        // Opening the screen again reads the stored value: Additional files is now off, while
        // Asset images, left untouched, stays on.
        Assert.Equal(new[] { "Additional files", "[ ] " }, Host.Texts(await OnHost.Row(list, "Additional files")));
        Assert.Equal(new[] { "Asset images", "[x] " }, Host.Texts(await OnHost.Row(list, "Asset images")));
        Assert.True(await app.Get<IUserSettings>().GetDownloadAssetImages());
    }

    [Fact]
    public async Task ImperialChosenIsMarkedStoredAndShownOnTheMoreTab()
    {
        var app = await MoreTab();
        // Metric is the unit before any choice.
        Assert.Equal(new[] { "Measurement unit", "Metric" }, Host.Texts(await OnHost.Row("more_fragment_list", "Measurement unit")));
        await Open("Measurement unit", "Units");
        // Reads the visibility of the row's check mark, which marks the selected unit.
        async Task<ViewStates> Mark(string unit) => (await OnHost.Row("recycler_view", unit)).FindViewById<ImageView>(OnHost.Id("row_selected")).Visibility;
        Assert.Equal((ViewStates.Visible, ViewStates.Invisible), (await Mark("Metric"), await Mark("Imperial")));

        await OnHost.TapRow("recycler_view", "Imperial");
        // The tap moves the mark at once, and the app settings no longer use metric.
        Assert.Equal((ViewStates.Invisible, ViewStates.Visible), (await Mark("Metric"), await Mark("Imperial")));
        Assert.False(app.Get<IAppSettings>().UseMetricUnit);

        await BackToMore();
        await OnHost.Shows("Imperial");
        Assert.Equal(new[] { "Measurement unit", "Imperial" }, Host.Texts(await OnHost.Row("more_fragment_list", "Measurement unit")));
    }

    [Fact]
    public async Task DebugSupportListsAnUnsyncedReadingSharesItAsCsvAndKeepsSlowBle()
    {
        // A fixed point id lets the expected screen text and CSV embed it.
        const string point = "6f1c2d9a-5555-4c1e-9a51-0c7c3e0a0005";
        var app = await MoreTab(async app =>
        {
            var measurements = app.Get<ISQLiteMeasurementRepository>();
            var reading = measurements.CreateMeasurement(MeasurementType.Temperature);
            (reading.Id, reading.PointId, reading.RouteId, reading.SensorSerialNumber) = (Guid.NewGuid().ToString(), point, "route-9", "QC-7781");
            reading.TimeStamp = new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.Zero);
            // The reading is stored directly in the repository, so it shows as unsynced.
            Assert.True(await measurements.Add(reading));
        });
        await Open("Debug support", "Debug support");
        await OnHost.Shows("Unsynced measurements: 1");
        // The row shows the type and point, then the serial with the UTC time marked Z, then the
        // route.
        await OnHost.Shows($"Temperature {point}\nQC-7781 2026-03-04 05:06:07Z\nRoute route-9");

        OnHost.Tap("export_unsynced_measurements");
        await Wait.Until(() => Host.ExternalIntents.Any(i => i.Action == Intent.ActionSend));
        var csv = Host.ExternalIntents.Single(i => i.Action == Intent.ActionSend).GetStringExtra(Intent.ExtraText);
        // The export sends a share intent with the CSV in its text extra. Splitting with
        // RemoveEmptyEntries drops a trailing newline, which leaves the header plus one row.
        Assert.Equal(new[] { "pointId,type,takenAt,routeId,isAdHoc,sensorSerialNr", $"{point},Temperature,2026-03-04 05:06:07Z,route-9,False,QC-7781" },
            csv.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));

        Assert.False(OnHost.View<Switch>("measurement_support_slow_ble_switch").Checked);
        OnHost.Tap("measurement_support_slow_ble_switch");
        // The setting is read straight after the tap, with no wait.
        Assert.True(app.Get<IQuickCollectWorkaroundSettings>().GetIsSlowBleEnabled());
        await BackToMore();
        await Open("Debug support", "Debug support");
        // The switch on the reopened screen reflects the stored value. This is polled because the
        // view may bind after the title shows.
        await Wait.Until(() => OnHost.View<Switch>("measurement_support_slow_ble_switch").Checked);
    }

    [Fact]
    public async Task LegalPagesShowTheirTextAndThePrivacyPolicyOpensInTheBrowser()
    {
        await MoreTab();
        await Open("End user license agreement", "End user license agreement");
        // Each legal page shows its own bundled text.
        await OnHost.Shows("The terms under which this app may be used");
        await BackToMore();
        await Open("Acknowledgments", "Acknowledgments");
        await OnHost.Shows("sqlite-net (MIT licence)");
        await BackToMore();

        await OnHost.TapRow("more_fragment_list", "Privacy policy");
        var browser = Assert.Single(Host.ExternalIntents);
        Assert.Equal((Intent.ActionView, "https://support.example/hc/en-us/articles/privacy-notice"), (browser.Action, browser.Data.ToString()));
        // The privacy policy is the only external intent and is sent as a view intent to the
        // browser, while the app stays on the main activity.
        Assert.IsType<MainActivity>(OnHost.Top);
    }
}
