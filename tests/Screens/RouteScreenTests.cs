/*
 * UI tests that drive the route screens through OnHost and wait on the views' state with
 * Wait.Until. Each test opens the routes tab, sometimes seeding the app first through a callback
 * or downloading from the backend, walks into a route's points page or a side screen, and then
 * checks the visible text, the activity stack or the stored state. Tap and Shows are shared by
 * every test here: Tap holds off until the button is enabled, and Shows matches the asset name
 * together with the point name, but only while the point name is visible.
 */
using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.OnBoarding;
using BrilaNor.XNative.Droid.Activities.Routes;

namespace BrilaNor.Tests.Screens;

// The route screens on the host: walking a route's points, the filter, the QR scanner,
// a point's PDF.
public class RouteScreenTests
{
    /// <summary>Taps the button once it is enabled (a point page blocks navigation while it loads).</summary>
    static async Task Tap(string id)
    {
        await Wait.Until(() => OnHost.View<Android.Views.View>(id).Enabled);
        OnHost.Tap(id);
    }

    /// <summary>Waits until the points page shows the asset and the point (null: no point name shown).</summary>
    static Task Shows(string asset, string point) => Wait.Until(() =>
        OnHost.View<TextView>("assetNameText")?.Text == asset &&
        (OnHost.View<TextView>("pointNameText") is var p && p.Visibility == Android.Views.ViewStates.Visible ? p.Text : null) == point);

    [Fact]
    public async Task PointsStepThroughTheAssetAndItsPointsAndDoneCloses()
    {
        await OnHost.RoutesTab();
        await OnHost.OpenRoute("Morning round");
        await OnHost.TapRow("fl_list", "Pump station");
        await OnHost.TapRow("recycler_view", "Pump 1");
        await OnHost.Until<PointsActivity>();
        // A point of null means the page opens on the asset itself, with the point name hidden,
        // before nextButton steps into its points.
        await Shows("Pump 1", null);
        Assert.Equal("Pump station", OnHost.View<TextView>("titleText").Text);

        // Next twice and then Previous once checks the order of the asset's points, Bearing
        // temperature before Belt condition, in both directions.
        await Tap("nextButton");
        await Shows("Pump 1", "Bearing temperature");
        await Tap("nextButton");
        await Shows("Pump 1", "Belt condition");
        // Belt condition is a single-choice point, so its options, such as Good, are on the page.
        await OnHost.Shows("Good");
        await Tap("previousButton");
        await Shows("Pump 1", "Bearing temperature");

        // Done leaves the points entirely: MainActivity comes back and no PointsActivity is left
        // on the stack.
        await Tap("doneButton");
        await OnHost.Until<MainActivity>();
        Assert.DoesNotContain(Host.Activities, a => a is PointsActivity);
    }

    [Fact]
    public async Task FilterOnAPlantLeavesOnlyItsRoutes()
    {
        // The seed adds Evening round next to Morning round, so the filter has a route to remove.
        var app = await OnHost.RoutesTab(Jobs.FilterTests.SecondRoute);
        await OnHost.Shows("Evening round");
        OnHost.Menu("action_filter");
        await OnHost.Until<FilterActivity>();
        await OnHost.Shows("North site");
        Assert.Equal("Company", OnHost.View<TextView>("companyNameText").Text);

        await OnHost.TapRow("filterRecyclerView", "Plant", "selectedCheckBox");
        await OnHost.Shows("[x] ");
        // Waits until the selection is stored before going back, because the route list applies
        // the stored filter items.
        await Wait.Until(() => app.Get<BrilaNor.Core.Services.IFilterStorageService>().IsAnyItemSelected());
        OnHost.Back();
        await OnHost.Until<MainActivity>();
        // Only the plant's route remains: Morning round is listed and Evening round is gone.
        await Wait.Until(() => OnHost.Screen is var screen && screen.Contains("Morning round") && !screen.Contains("Evening round"));
    }

    [Fact]
    public async Task ScannedCodeOpensItsAsset()
    {
        // The pump's code, linked on the device as the edit-asset screen links it.
        await OnHost.RoutesTab(app => app.Get<BrilaNor.Core.SQLite.ISQLiteCustomNodeIdRepository>().ReplaceIfNewer(
            TestData.AssetId, "PUMP-0001", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), BrilaNor.Core.Models.SQLite.CustomIdOrigin.Local));
        await OnHost.OpenRoute("Morning round");
        await OnHost.TapRow("fl_list", "Scan asset QR code");
        await OnHost.Until<QRScannerActivity>();
        // The simulated camera has to be scanning before a code is shown to it.
        await Wait.Until(() => ZXing.Mobile.MobileBarcodeScanner.Camera.Scanning);
        ZXing.Mobile.MobileBarcodeScanner.Camera.Show("PUMP-0001");
        // The scanned text is matched to the pump through the link seeded above, and the scanner
        // closes once the points page opens.
        await OnHost.Until<PointsActivity>();
        await Shows("Pump 1", null);
        Assert.DoesNotContain(Host.Activities, a => a is QRScannerActivity);
    }

    [Fact]
    public async Task AdditionalFileButtonOpensThePointsPdfAndCloseReturns()
    {
        // Signed in against the server's stand-in, the routes downloaded from the routes tab.
        var app = await OnHost.Downloaded();
        await OnHost.OpenRoute("Pump P-101 round");
        await OnHost.TapRow("fl_list", "Pulp preparation");
        await OnHost.TapRow("recycler_view", "Refiner pump P-101");
        await OnHost.Until<PointsActivity>();
        await Shows("Refiner pump P-101", null);
        await Tap("nextButton");
        await Shows("Refiner pump P-101", "Bearing temperature");

        // The point's manual (manual.pdf: one page of 300 x 160 points), fitted to the screen's width.
        await Wait.Until(() => OnHost.View<Android.Views.View>("additionalFileButton").Visibility == Android.Views.ViewStates.Visible);
        await Tap("additionalFileButton");
        await OnHost.Until<PdfViewer>();
        await OnHost.Shows("pump-manual.pdf");
        Assert.Equal("1/1", OnHost.View<TextView>("currentPage").Text);
        var page = OnHost.View<Com.Ixnenex.Zoomage.ZoomageView>("imageView").Bitmap;
        var width = Android.Content.Res.Resources.App.DisplayMetrics.WidthPixels;
        // The page is scaled to the screen's width and keeps the manual's 300:160 ratio. For
        // example, a width of 1080 gives (int)(1080 / 300f * 160) = 576. The bitmap must also not
        // be recycled.
        Assert.Equal((width, (int)(width / 300f * 160), false), (page.Width, page.Height, page.IsRecycled));

        // Closing the viewer returns to the same point, and PdfViewer leaves the stack.
        OnHost.Tap("btnPdfClose");
        await OnHost.Until<PointsActivity>();
        await Shows("Refiner pump P-101", "Bearing temperature");
        Assert.DoesNotContain(Host.Activities, a => a is PdfViewer);
    }
}
