using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;
using BrilaNor.Core.Services;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using Plugin.BluetoothLE.Simulation;

namespace BrilaNor.Tests.Screens;

// The sensor jobs on the host, on the simulated radio with simulated sensors: the devices tab (J30),
// device info (J31), the firmware update (J32), the grease gun's debug screen (J33), live reading
// and its results (J34, J35), and the lubrication and vibration points of a route (J16, J17).
public class SensorScreenTests
{
    /// <summary>Starts for a stored user (signed in at the server's stand-in when asked) and opens the tab.</summary>
    static async Task<TestApp> OnTab(string tab, SimulatedDevice sensor, bool backend = false)
    {
        var app = backend ? await TestApp.StartWithBackendAsync() : await TestApp.StartAsync();
        if (backend) await SyncSteps.SignIn(app); else await TestData.SignedInUser(app);
        SensorSteps.SwitchOn(sensor);
        await OnHost.LaunchToTabs();
        Host.Run(() => OnHost.View<BottomNavigationView>("bottomNavigation").SelectedItemId = OnHost.Id(tab));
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
    public async Task GunInfoShowsWhatItReportsAndWritesTheNameAndDensityEntered()
    {
        var gun = new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 7", "TL-20-0077");
        await OnTab("tab_devices", gun);
        await Connect("TLGB20 Bay 7");
        await OnHost.TapRow("recycler_view", "TLGB20 Bay 7");
        await OnHost.Shows("TL-20-0077");
        Assert.Contains("Bluetooth firmware\n  2.1.3\n", OnHost.Screen);
        Assert.Contains("Grease density\n  [0.9]\n", OnHost.Screen);

        await Enter("Device name", "Bay7 N");
        await Enter("Lubricant", "EP2 Li");
        // Past the gun's 2.55 g/cm³: refused.
        await Enter("Grease density", "3");
        await OnHost.Shows("(snackbar) Enter a valid grease density.");
        await Enter("Grease density", "1.25");
        await Wait.Until(() => gun.GreaseDensity == 1.25f && gun.Advertisement.LocalName == "Bay7 N");

        // Opened again, the info screen shows what was kept.
        OnHost.Back();
        await OnHost.TapRow("recycler_view", "Bay7 N");
        await OnHost.Shows("[EP2 Li]");
        await OnHost.Shows("Grease density\n  [1.25]\n");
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
        await OnHost.Shows("The firmware was updated.");
        Assert.Contains("100%", OnHost.Screen);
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
        await OnHost.Shows("Done");
        Assert.Contains("TotalQuantity: 1.169", OnHost.Screen);
        Assert.Contains("TotalQuantity: 2.339", OnHost.Screen);
    }
}
