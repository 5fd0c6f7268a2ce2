using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Services.Users;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using Microsoft.Maui.ApplicationModel.Communication;
using Plugin.BluetoothLE.Simulation;

namespace BrilaNor.Tests.Screens;

// The sensor jobs on the host, on the simulated radio with simulated sensors: the devices tab,
// device info, the firmware update, the grease gun's debug screen, live reading
// and its results, and the lubrication and vibration points of a route.
public class SensorScreenTests
{
    /// <summary>Starts for a stored user (signed in at the server's stand-in when asked) and opens the tab.</summary>
    static async Task<TestApp> OnTab(string tab, SimulatedDevice sensor, bool backend = false)
    {
        var app = backend ? await TestApp.StartWithBackendAsync() : await TestApp.StartAsync();
        if (backend) await SyncSteps.SignIn(app); else await TestData.SignedInUser(app);
        if (sensor != null) SensorSteps.SwitchOn(sensor);
        await OnHost.LaunchToTabs();
        await OnHost.SelectTab(tab);
        return app;
    }

    /// <summary>Taps the sensor's row on the devices tab and waits until the row shows it connected.</summary>
    static async Task Connect(string name)
    {
        await OnHost.Shows("Searching for devices");
        await OnHost.TapRow("recycler_view", name);
        await Wait.Until(async () => (await OnHost.InRow<ImageView>("recycler_view", name, "sensor_connecteded")).Visibility == Android.Views.ViewStates.Visible);
    }

    /// <summary>Types into the row's field and leaves it, as moving to the next field does.</summary>
    static async Task Enter(string row, string text)
    {
        var field = await OnHost.InRow<EditText>("sectionsRecyclerView", row, "valueEditText");
        Host.Run(() => { field.Type(text); field.ClearFocus(); });
    }

    [Fact]
    public async Task DevicesTabConnectsTheFoundSensorBadgesItsFirmwareAndKeepsItAsDefault()
    {
        // Core firmware r41; the server's record is r42.
        var app = await OnTab("tab_devices", new QuickCollect1Device(Guid.NewGuid()), backend: true);
        await Connect("CMDT-391 100123");
        await OnHost.Shows("Update firmware");

        await OnHost.TapRow("recycler_view", "CMDT-391 100123");
        var setAsDefault = await OnHost.InRow<Switch>("sectionsRecyclerView", "Set as default", "switchView");
        Host.Run(() => setAsDefault.PerformClick());
        OnHost.Tap("deviceInfo_disconnect");
        await OnHost.Shows("Do you want to disconnect CMDT-391 100123?");
        await OnHost.TapInPopup("popup_ok_button");

        await OnHost.Shows("CMDT-391 100123 (Default)");
        Assert.DoesNotContain("Update firmware", OnHost.Screen);
        Assert.Single(app.Get<IDefaultSensorsService>().GetDefaultSensors().Sensors);
    }

    [Fact]
    public async Task DevicesTabFindsTheSensorOnceBluetoothIsSwitchedOn()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        var radio = (SimulatedAdapter)Plugin.BluetoothLE.CrossBleAdapter.Current;
        radio.Power(false);
        SensorSteps.SwitchOn(new QuickCollect1Device(Guid.NewGuid()));
        await OnHost.LaunchToTabs();
        await OnHost.SelectTab("tab_devices");
        await Wait.Until(() => OnHost.View<TextView>("tv_empty_view")?.Visibility == Android.Views.ViewStates.Visible);
        radio.Power(true);
        await Connect("CMDT-391 100123");
    }

    [Fact]
    public async Task GunInfoShowsWhatItReportsAndWritesTheNameAndDensityEntered()
    {
        var gun = new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 7", "TL-20-0077");
        await OnTab("tab_devices", gun);
        await Connect("TLGB20 Bay 7");
        await OnHost.TapRow("recycler_view", "TLGB20 Bay 7");
        await OnHost.Shows("TL-20-0077", "Bluetooth firmware\n  2.1.3\n");
        Assert.Contains("Grease density\n  [0.9]\n", OnHost.Screen);

        await Enter("Device name", "Bay7 N");
        await Enter("Lubricant", "EP2 Li");
        // Past the gun's 2.55 g/cm³: refused.
        await Enter("Grease density", "3");
        await OnHost.Shows("(snackbar) Enter a valid grease density.");
        await Enter("Grease density", "1.25");
        await Wait.Until(() => gun.GreaseDensity == 1.25f && gun.Advertisement.LocalName == "Bay7 N");

        // Opened again from the row that shows the gun's new name, the info screen shows the lubricant kept.
        OnHost.Back();
        await OnHost.TapRow("recycler_view", "Bay7 N");
        await OnHost.Shows("[EP2 Li]");
    }

    [Fact]
    public async Task FirmwareUpdateFromTheInfoScreenWritesTheServersImage()
    {
        var sensor = new QuickCollect1Device(Guid.NewGuid());
        await OnTab("tab_devices", sensor, backend: true);
        await Connect("CMDT-391 100123");
        await OnHost.TapRow("recycler_view", "CMDT-391 100123");
        await OnHost.Shows("(Update sensor firmware)");
        OnHost.Tap("updateFwButton");
        await OnHost.Shows("Updating firmware");
        await OnHost.Shows("The firmware was updated.", "100%");
        OnHost.Press(Android.Content.DialogButtonType.Neutral);

        // Back on the info screen once the sensor has restarted: r42, and no update offered.
        await OnHost.Shows("Core firmware\n  42\n");
        Assert.DoesNotContain("Update sensor firmware", OnHost.Screen);
    }

    /// <summary>Picks the spinner's item as a person does from its drop-down.</summary>
    static void Pick(string spinner, string item) => Host.Run(() =>
    {
        var view = OnHost.View<Spinner>(spinner);
        view.SetSelection(Enumerable.Range(0, view.Adapter.Count).Single(i => view.Adapter.GetItem(i).ToString() == item));
    });

    [Fact]
    public async Task GunDebugScreenSendsCommandsAndShowsTheAnswers()
    {
        var gun = new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 8", "TL-20-0088");
        await OnTab("tab_devices", gun);
        await Connect("TLGB20 Bay 8");
        await OnHost.TapRow("recycler_view", "TLGB20 Bay 8");
        var settings = await OnHost.InRow<TextView>("sectionsRecyclerView", "Settings", "header_title_text_view");
        Host.Run(() => settings.PerformLongClick());
        await OnHost.Shows("SerialNumber:\t\tTL-20-0088");

        Pick("cmdSpinner", "GetLubricationStatus");
        OnHost.Tap("cmdButton");
        await OnHost.Shows("Command: GetLubricationStatus\nSuccess: YES");
        Pick("readSettingSpinner", "Flashlight status");
        OnHost.Tap("readSettingButton");
        await Wait.Until(() => OnHost.Screen.Split("FlashlightOn:\t\tNo").Length == 3);

        // 2 in the unit shown first, grams, not picked again: two strokes of 1.3 cm³ at 0.9 g/cm³.
        OnHost.Type("settingAmountEditText", "2");
        OnHost.Tap("settingsButton");
        await OnHost.Shows("Ready");
        gun.PullTrigger(2);
        await OnHost.Shows("Done", "TotalQuantity: 1.169");
        Assert.Contains("TotalQuantity: 2.339", OnHost.Screen);
    }

    /// <summary>The status icon of the live reading's card, as a drawable's name.</summary>
    static bool Status(string card, string drawable) =>
        OnHost.View<Google.Android.Material.Card.MaterialCardView>(card).FindViewById<ImageView>(OnHost.Id("icon_status")).ImageResource ==
        Android.Content.Res.Resources.App.GetIdentifier(drawable, "drawable", null);

    [Fact]
    public async Task LiveReadingShowsTheSensorsReadingsAgainstTheMachineSetUp()
    {
        // A QuickCollect 2: 17 mm/s peak, 1.1 gE peak, 36.5 °C.
        await OnTab("tab_devices", new QuickCollect2Device(Guid.NewGuid(), "CMDT-392", "39200417", model: 1, coreFirmware: "1.4.2") { VelocityAmplitude = 17 });
        await Connect("CMDT-392");
        await OnHost.SelectTab("tab_live_reading");
        await OnHost.Shows("mm/s");
        OnHost.Menu("item_menu_settings");
        await OnHost.Shows("MACHINE ID");
        Host.Run(() => { var id = OnHost.View<EditText>("input"); id.Type("Fan 12"); id.ClearFocus(); });

        // A large machine on a flexible mount; a machine size's info on its own page.
        await OnHost.TapRow("liveReadingSettings_list", "Velocity (mm/s)");
        await OnHost.TapRow("velocitySettings_list", "Large machine");
        await OnHost.TapRow("velocitySettings_list", "Flexible");
        var info = await OnHost.InRow<ImageView>("velocitySettings_list", "Large machine", "velocitySettingsCheckboxRow_infoImageView");
        Host.Run(() => info.PerformClick());
        await OnHost.Shows("Above 300 kW, or shaft height above 315 mm.");
        OnHost.Back();
        OnHost.Back();

        // Bearing bore 60 mm at 2900 rpm: the gE limits follow.
        await OnHost.TapRow("liveReadingSettings_list", "Enveloped acceleration (gE)");
        var bore = await OnHost.InRow<EditText>("recyclerview_ge_entry", "[ ]", "edt_row_item");
        Host.Run(() => bore.Type("60"));
        var rpm = await OnHost.InRow<EditText>("recyclerview_ge_entry", "[ ]", "edt_row_item");
        Host.Run(() => rpm.Type("2900"));
        await OnHost.Shows("Danger\n  12.107\n  Alert\n  4.048");
        OnHost.Back();

        // Temperature alert at 30 °C.
        await OnHost.TapRow("liveReadingSettings_list", "Temperature (°C)");
        var alert = await OnHost.InRow<EditText>("tempSettings_recyclerView", "[72]", "tempSettingsDigitRow_input");
        Host.Run(() => alert.Type("30"));
        OnHost.Back();
        await OnHost.Shows("[Fan 12]", "Velocity (mm/s)\n  Danger\n  11.1\n  Alert\n  7.1\n");
        Assert.Contains("Temperature (°C)\n  Danger\n  82\n  Alert\n  30\n", OnHost.Screen);

        // 12 mm/s RMS past the danger limit, 2.2 gE under the alert limit, 36.5 °C past the alert limit.
        OnHost.Back();
        await Wait.Until(() => Status("card_velocity", "ic_alarm_danger_red") && Status("card_ge", "ic_alarm_none") && Status("card_temperature", "ic_alarm_alert_yellow"));
        Assert.Matches(@"Velocity\n  1[12]\.\d+ mm/s", OnHost.Screen);
    }

    [Fact]
    public async Task TemperatureLimitTypedInFahrenheitIsStoredInCelsius()
    {
        var app = await OnTab("tab_live_reading", null);
        app.Get<IAppSettings>().SetValue("USER_PREFERRED_UNIT", "IMPERIAL");
        OnHost.Menu("item_menu_settings");
        await OnHost.TapRow("liveReadingSettings_list", "Temperature (°F)");
        var alert = await OnHost.InRow<EditText>("tempSettings_recyclerView", "[161.6]", "tempSettingsDigitRow_input");
        Host.Run(() => alert.Type("86"));
        OnHost.Back();
        await OnHost.Shows("Temperature (°F)\n  Danger\n  179.6\n  Alert\n  86\n");
        Assert.Equal(30, (await app.Get<IMachineService>().GetMachine()).TemperatureThresholds.InnerHigh.Value, 3);
    }

    [Fact]
    public async Task LiveReadingInFahrenheitLeavesTheMachinesLimitsInCelsius()
    {
        var app = await OnTab("tab_devices", new QuickCollect1Device(Guid.NewGuid()));
        app.Get<IAppSettings>().SetValue("USER_PREFERRED_UNIT", "IMPERIAL");
        await Connect("CMDT-391 100123");
        await OnHost.SelectTab("tab_live_reading");
        // The default machine has no velocity limits: the gauge is hidden once the limits are read.
        await Wait.Until(() => OnHost.View<Google.Android.Material.Card.MaterialCardView>("card_velocity").FindViewById<Android.Views.View>(OnHost.Id("gauge")).Visibility == Android.Views.ViewStates.Gone);
        OnHost.Menu("item_menu_settings");
        await OnHost.Shows("Temperature (°F)\n  Danger\n  179.6\n  Alert\n  161.6\n");
    }

    [Fact]
    public async Task TabsLeftAndReopenedListenForBannersOnce()
    {
        var app = await OnTab("tab_live_reading", null);
        var banners = app.Get<BrilaNor.Core.Interfaces.IBannerMessageService>();
        var listeners = (System.Collections.IList)banners.GetType().GetField("listeners", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(banners);
        var count = listeners.Count;
        await OnHost.SelectTab("tab_devices");
        await OnHost.Shows("Searching for devices");
        await OnHost.SelectTab("tab_live_reading");
        Assert.Equal(count, listeners.Count);
    }

    [Fact]
    public async Task CollectedReadingsAreShownAndMailedAsCsv()
    {
        await OnTab("tab_devices", new QuickCollect1Device(Guid.NewGuid()) { Velocity = 8 });
        await Connect("CMDT-391 100123");
        await OnHost.SelectTab("tab_live_reading");
        await OnHost.Shows("mm/s");
        OnHost.Tap("button_measure");
        await OnHost.Until<BrilaNor.XNative.Droid.Activities.LiveReading.LiveReadingResultsActivity>();
        await OnHost.Shows("Measurement results");
        Assert.Matches(@"Velocity\n  8\.\d+ mm/s\n", OnHost.Screen);

        var before = Email.LastMessage;
        OnHost.Tap("button_left");
        await Wait.Until(() => Email.LastMessage != before);
        var mail = Email.LastMessage;
        // No machine set up: no limits, so the status is unknown.
        Assert.StartsWith("Live reading: Unknown", mail.Subject);
        Assert.Equal(new[] { "MachineUnknown_StatusUnknown_gE.csv", "MachineUnknown_StatusUnknown_Velocity.csv" }, mail.Attachments.Select(a => Path.GetFileName(a.FullPath)));
        // The velocity spectrum: 801 lines, the largest at the running speed (24.75 Hz, on the 25 Hz line).
        var velocity = File.ReadAllLines(mail.Attachments[1].FullPath).Where(l => l.Length > 0 && char.IsDigit(l[0]))
            .Select(l => l.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToList();
        Assert.Equal(801, velocity.Count);
        Assert.Equal(25.0, velocity.MaxBy(v => v[1])[0]);

        OnHost.Tap("button_right");
        await OnHost.Until<MainActivity>();
    }

    /// <summary>From the routes tab: downloads, opens the seed's route and the pump's points.</summary>
    static async Task OpenPump()
    {
        await OnHost.SelectTab("tab_routes");
        // The button takes taps once the tab's list has resumed.
        await Wait.Until(() => { var tapped = false; Host.Run(() => tapped = OnHost.View<Android.Views.View>("downloadButton")?.PerformClick() == true); return tapped; });
        await OnHost.Shows("Download completed");
        await OnHost.OpenRoute("Pump P-101 round");
        await OnHost.TapRow("fl_list", "Pulp preparation");
        await OnHost.Shows("Refiner pump P-101");
    }

    /// <summary>Connects the gun from the devices tab, opens the route's lubrication point and waits until the gun has its settings.</summary>
    static async Task LubricationPoint(string gun)
    {
        await Connect(gun);
        await OpenPump();
        await OnHost.TapRow("recycler_view", "Motor bearing grease");
        await OnHost.Until<BrilaNor.XNative.Droid.Activities.Routes.PointsActivity>();
        await OnHost.Shows("Sending settings to the sensor");
        await Wait.Until(() => !OnHost.Screen.Contains("Sending settings to the sensor"));
    }

    /// <summary>The total stored for the route's lubrication point, once stored.</summary>
    internal static async Task<INumericValueMeasurement> StoredLubrication(TestApp app)
    {
        INumericValueMeasurement stored = null;
        await Wait.Until(async () => (stored = await app.Get<IMeasurementService>().GetLatestMeasurementByPointId<INumericValueMeasurement>(Seed.PtLube, "r-1")) != null);
        return stored;
    }

    [Fact]
    public async Task LubricationPointSendsTheGunItsSettingsAndStoresTheDispensedTotal()
    {
        var gun = new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 9", "TL-20-0099");
        var app = await OnTab("tab_devices", gun, backend: true);
        // The point's 5 g are sent to the gun, which then takes strokes: three of 1.3 cm³ at 0.9 g/cm³.
        await LubricationPoint("TLGB20 Bay 9");
        Assert.Contains("Motor bearing grease\n  Grease nipple on the DE bearing\n", OnHost.Screen);
        gun.PullTrigger(3);
        await OnHost.Shows("[3.51]");
        var stored = await StoredLubrication(app);
        Assert.Equal((3.51, "gram"), (Math.Round(stored.Value, 3), stored.Unit));
    }

    /// <summary>Lubrication in demo mode: started with UseMockCGG (a launch flag, on for the rest of the process, so this runs last).</summary>
    internal static async Task DemoGunDispensesThePlannedAmount()
    {
        AppFeatureFlags.SetFlags("app", new[] { "UseMockCGG" });
        var app = await OnTab("tab_devices", null, backend: true);
        await LubricationPoint("TLGB20 Demo");
        // Whole strokes of 1.17 g up to the 5 g planned.
        await OnHost.Shows("[5.85]");
        Assert.Equal(5.85, (await StoredLubrication(app)).Value, 3);
    }

    [Fact]
    public async Task VibrationPointConnectsTheDefaultSensorFailsTheIcpCheckThenMeasures()
    {
        var sensor = new QuickCollect1Device(Guid.NewGuid()) { Velocity = 5 };
        var app = await OnTab("tab_devices", sensor, backend: true);
        await Connect("CMDT-391 100123");
        await OnHost.TapRow("recycler_view", "CMDT-391 100123");
        var setAsDefault = await OnHost.InRow<Switch>("sectionsRecyclerView", "Set as default", "switchView");
        Host.Run(() => setAsDefault.PerformClick());
        OnHost.Tap("deviceInfo_disconnect");
        await OnHost.TapInPopup("popup_ok_button");
        await OnHost.Shows("(Default)");
        await OpenPump();
        await OnHost.TapRow("recycler_view", "Motor DE");
        await OnHost.Until<BrilaNor.XNative.Droid.Activities.Routes.PointsActivity>();
        await OnHost.Shows("(Collect data)", "[1480]");

        // An external sensor with an open circuit: the ICP check fails the measurement, nothing is stored.
        sensor.IcpStatus = 3;
        OnHost.Tap("measureTimeButton");
        await OnHost.Until<BrilaNor.XNative.Droid.Activities.Routes.CollectedDataActivity>();
        await OnHost.Shows("Some measurements failed. Retake them or continue.");
        Assert.Null(await Stored<IMeasurement>(Seed.PtVel));

        // Retaken once it is mended: 5 mm/s at running speed and 35 % of it at twice that, 5.3 mm/s, past the 4.5 alert limit.
        sensor.IcpStatus = 0;
        OnHost.Tap("retakeButton");
        await OnHost.Shows("(Continue)");
        Assert.Matches(@"Velocity\n  5\.[1-5]\d* mm/s\n", OnHost.Screen);
        var (acc, vel, env) = (await Stored<ISignatureMeasurement>(Seed.PtAcc), await Stored<ISignatureMeasurement>(Seed.PtVel), await Stored<ISignatureMeasurement>(Seed.PtEnv));
        var temp = await Stored<INumericValueMeasurement>(Seed.PtTemp);
        Assert.Equal((4096, 1601, 801, 401), (acc.TimeWaveForm.Count, acc.Spectrum.Count, vel.Spectrum.Count, env.Spectrum.Count));
        Assert.Equal((AlarmStatus.ALERT, AlarmStatus.GOOD, 38.0), (vel.MeasurementAlarmStatus, acc.MeasurementAlarmStatus, Math.Round(temp.Value)));

        // The location is the asset's last: continuing leaves the points.
        OnHost.Tap("continueButton");
        await OnHost.Until<MainActivity>();
        Assert.DoesNotContain(Host.Activities, a => a is BrilaNor.XNative.Droid.Activities.Routes.PointsActivity);

        async Task<T> Stored<T>(string pointId) where T : IMeasurement =>
            await app.Get<IMeasurementService>().GetLatestMeasurementByPointId<T>(pointId, "r-1");
    }
}

// Lubrication in demo mode, in its own class that the assembly's orderer runs last.
public class DemoModeTests
{
    [Fact]
    public Task DemoGunDispensesThePlannedAmountInDemoMode() => SensorScreenTests.DemoGunDispensesThePlannedAmount();
}
