using Android.App;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Services;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Login;
using BrilaNor.XNative.Droid.Activities.OnBoarding;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.CustomViewComponents;
using Google.Android.Material.BottomNavigation;

namespace BrilaNor.Tests.Screens;

// The account's screens on the host: reset password and select company; and the asset's:
// its page with image and compliance, edit asset, a point's trend and the
// full-screen image with the location's marker.
public class AccountScreenTests
{
    /// <summary>Signed in against the server's stand-in, the routes downloaded, the pump's asset page open.</summary>
    static async Task<TestApp> PumpPage()
    {
        var app = await OnHost.Downloaded();
        await OnHost.OpenRoute("Pump P-101 round");
        await OnHost.TapRow("fl_list", "Pulp preparation");
        await OnHost.TapRow("recycler_view", "Refiner pump P-101");
        await OnHost.Until<PointsActivity>();
        await OnHost.Shows("Can collect data");
        return app;
    }

    /// <summary>Steps with Next until the page shows the point.</summary>
    static async Task NextTo(string point)
    {
        while (OnHost.View<TextView>("pointNameText") is not { Visibility: ViewStates.Visible, Text: var shown } || shown != point)
        {
            var next = OnHost.View<View>("nextButton");
            await Wait.Until(() => next.Enabled);
            var before = OnHost.View<TextView>("pointNameText").Text;
            OnHost.Tap("nextButton");
            await Wait.Until(() => OnHost.View<TextView>("pointNameText").Text != before);
        }
    }

    // Forgot password, the e-mailed code verified, a new password set; it logs in to the tabs.
    [Fact]
    public async Task ForgotPasswordCodeSetsANewPasswordAndLogsIn()
    {
        var app = await TestApp.StartWithBackendAsync();
        Host.Launch(typeof(InitialActivity));
        await OnHost.Until<LoginActivity>();
        OnHost.Tap("btnForgotPassword");
        await Wait.Until(() => OnHost.View<EditText>("emailEditText") != null);
        OnHost.Type("emailEditText", "ida.inspector@example.com");
        OnHost.Tap("resetButton");
        await OnHost.Shows("Check your e-mail");
        // The code the server e-mailed, read from its store.
        OnHost.Type("codeEditText", app.Backend.GetResetCode("ida.inspector@example.com"));
        OnHost.Tap("verifyButton");
        await Wait.Until(() => OnHost.View<EditText>("newPasswordEditText") != null);
        OnHost.Type("newPasswordEditText", "Renewed#2025");
        OnHost.Type("confirmPasswordEditText", "Renewed#2025");
        await OnHost.Shows("ida.inspector@example.com\n  [************]\n  [************]\n  (Update and log in)");
        OnHost.Tap("updateAndLoginButton");
        await OnHost.Until<OnBoardingActivity>();
        Assert.Equal("Renewed#2025", app.Backend.Data.Users.Single(u => u.Id == "u-1").Password);
    }

    // From the More tab the user with two companies picks the other; the tabs show its name.
    [Fact]
    public async Task PickedCompanyIsTheTabsSubtitle()
    {
        var app = await TestApp.StartWithBackendAsync();
        Assert.True(await app.Get<IAuthService>().Login("ole.operator@example.com", "Operate#2024"));
        await app.Get<IUserSettings>().SetSelectedCompany("c-1", "Nordvik Paper");
        await OnHost.LaunchToTabs();
        await OnHost.Shows("== MainActivity - Routes - Nordvik Paper");
        await OnHost.SelectTab("tab_more");
        await OnHost.Shows("Company\n  Nordvik Paper");
        await OnHost.TapRow("more_fragment_list", "Nordvik Paper");
        await OnHost.Until<SelectCompanyActivity>();
        await OnHost.TapRow("companiesRecyclerView", "Fjordline Foods");
        OnHost.Tap("selectCompaniesOkButton");
        await OnHost.Until<MainActivity>();
        await OnHost.Shows("== MainActivity - More - Fjordline Foods");
        Assert.Equal("c-2", await app.Get<IUserSettings>().GetSelectedCompanyId());
    }

    // The asset page shows the asset's image from the server, and its switch offers the
    // compliance categories.
    [Fact]
    public async Task AssetPageShowsItsImageAndTheSwitchOffersCompliance()
    {
        var app = await PumpPage();
        using var http = new HttpClient();
        var bytes = await http.GetByteArrayAsync(app.Backend.BaseUrl + "/files/pump.png");
        var png = Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
        await Wait.Until(() => OnHost.View<ImageView>("assetview_image") is { Visibility: ViewStates.Visible, Bitmap: not null });
        var shown = OnHost.View<ImageView>("assetview_image").Bitmap;
        Assert.Equal((png.Width, png.Height), (shown.Width, shown.Height));

        Host.Run(() => OnHost.View<Switch>("cancollect_switch").PerformClick());
        await OnHost.Shows("Not monitored\n    Out of service");
    }

    // The asset of the stored route set out of service from its page, under maintenance: stored,
    // and its page shows it.
    [Fact]
    public async Task OutOfServiceSetFromTheAssetPageIsStoredAndShown()
    {
        var app = await OnHost.RoutesTab();
        await OnHost.OpenRoute("Morning round");
        await OnHost.TapRow("fl_list", "Pump station");
        await OnHost.TapRow("recycler_view", "Pump 1");
        await OnHost.Until<PointsActivity>();
        await OnHost.Shows("Can collect data");
        // The switch takes a change once the page has loaded its state (it is disabled meanwhile).
        await Wait.Until(() => OnHost.View<Switch>("cancollect_switch").Enabled);
        Host.Idle();

        Host.Run(() => OnHost.View<Switch>("cancollect_switch").PerformClick());
        await OnHost.Pick("Out of service");
        await Wait.Until(() => OnHost.View<View>("saveButton") != null);
        await OnHost.Shows("Under maintenance");
        OnHost.TapText(null, "Under maintenance");
        OnHost.Tap("saveButton");
        await OnHost.Shows("Data can't be collected\n  Out of service - Under maintenance");
        Assert.Null(OnHost.View<View>("saveButton"));
        Assert.True(await app.Get<IComplianceService>().HasCompliance(TestData.AssetId, TestData.RouteId));
    }

    // Edit asset from the asset page's menu: unlink the pump's code, then link a scanned one;
    // each reaches the server's asset.
    [Fact]
    public async Task EditAssetUnlinksAndLinksTheScannedCode()
    {
        var app = await PumpPage();
        var pump = app.Backend.Data.Hierarchy.Single(n => n.Id == Seed.Asset1);
        OnHost.Tap("moreButton");
        await OnHost.Pick("Edit asset");
        await OnHost.TapRow("asset_list", "(Unlink QR code)", "editAssetButton");
        await OnHost.Shows("(Link QR code)");
        Assert.Null(pump.Metadata.Single(m => m.Key == "customNodeId").Value);

        await OnHost.TapRow("asset_list", "(Link QR code)", "editAssetButton");
        await OnHost.Until<QRScannerActivity>();
        await Wait.Until(() => ZXing.Mobile.MobileBarcodeScanner.Camera.Scanning);
        ZXing.Mobile.MobileBarcodeScanner.Camera.Show("PUMP-0042");
        await OnHost.Until<PointsActivity>();
        await OnHost.Shows("(Unlink QR code)");
        Assert.Equal("PUMP-0042", pump.Metadata.Single(m => m.Key == "customNodeId").Value);
    }

    // The trend of the bearing temperature from the point's menu: the server's readings plotted
    // with its alarm limits.
    [Fact]
    public async Task TrendOfAPointPlotsTheServersReadings()
    {
        await PumpPage();
        await NextTo("Bearing temperature");
        OnHost.Tap("moreButton");
        await OnHost.Pick("View past measurements");
        await OnHost.Until<TrendHistoryActivity>();
        await OnHost.Shows("Bearing temperature");
        await Wait.Until(() => OnHost.View<LinearLayout>("MainContent").ChildCount == 1);
        var plot = (OxyPlot.Android.PlotView)OnHost.View<LinearLayout>("MainContent").GetChildAt(0);
        var series = Assert.IsType<OxyPlot.Series.LineSeries>(Assert.Single(plot.Model.Series));
        Assert.Equal(new[] { 61.5, 64.0, 78.2 }, series.Points.Select(p => p.Y));
        // With the point's alarm limits as lines.
        Assert.Equal(new[] { 90.0, 75, 0, 10 }, plot.Model.Annotations.OfType<OxyPlot.Annotations.LineAnnotation>().Select(a => a.Y));
        OnHost.Tap("CloseButton");
        await OnHost.Until<PointsActivity>();
    }

    // The motor's drive-end location shows the asset image; tapped, it opens full screen with
    // the location's marker placed on the image (x 0.3, y 0.45 of the picture).
    [Fact]
    public async Task LocationImageOpensFullScreenWithItsMarkerPlaced()
    {
        await PumpPage();
        await NextTo("Motor DE");
        await Wait.Until(() => OnHost.View<ImageView>("assetImageView") is { Visibility: ViewStates.Visible, Bitmap: not null });
        OnHost.Tap("assetImageView");
        await Wait.Until(() => OnHost.View<RelativeLayout>("relativeLayout1")?.Children.OfType<MeasurementLocationButtonWithText>().Any() == true);
        var group = OnHost.View<RelativeLayout>("relativeLayout1");
        var image = (ImageView)group.GetChildAt(0);
        var marker = group.Children.OfType<MeasurementLocationButtonWithText>().Single();
        await Wait.Until(() => marker.TranslationX > 0);
        // The picture is fitted into the image view, centred; the marker's centre (51 px in from
        // the corner of its 102 px box) is on the location.
        var (w, h, bw, bh) = (image.Width, image.Height, image.Bitmap.Width, image.Bitmap.Height);
        var scale = Math.Min(w / (float)bw, h / (float)bh);
        Assert.Equal((w - bw * scale) / 2 + bw * scale * 0.3 - 51, marker.TranslationX, 0.5);
        Assert.Equal((h - bh * scale) / 2 + bh * scale * 0.45 - 51, marker.TranslationY, 0.5);

        OnHost.Tap("btn_close");
        await Wait.Until(() => OnHost.View<RelativeLayout>("relativeLayout1") == null);
        // Done closes the page (its location stops listening for sensors).
        await Wait.Until(() => OnHost.View<View>("doneButton").Enabled);
        OnHost.Tap("doneButton");
        await OnHost.Until<MainActivity>();
    }
}
