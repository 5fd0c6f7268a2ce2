using Android.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;
using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.OnBoarding;
using BrilaNor.XNative.Droid.Activities.Routes;
using Microsoft.Maui.Networking;
using ZXing.Mobile;

namespace BrilaNor.Tests.Screens;

// The hierarchy, its ad hoc collection and edit asset's pick of an asset on the host: the hierarchy tab's root, select plant, plant
// details (update, remove), the assets-waiting popup, an asset's ad hoc collection to its summary,
// and select asset after a scan.
public class HierarchyScreenTests
{
    /// <summary>Signs in as the seed user, then (after the setup) starts the app and opens the tab.</summary>
    private static async Task<TestApp> OnTab(string tab, Func<TestApp, Task> setup = null)
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        if (setup != null) await setup(app);
        await OnHost.LaunchToTabs();
        await OnHost.SelectTab(tab);
        return app;
    }

    /// <summary>The plant p-1 downloaded and selected, as select plant leaves it.</summary>
    private static async Task DownloadedPlant(TestApp app)
    {
        await app.Get<IPlantDownloader>().FetchPlants("c-1");
        await app.Get<ISQLiteAdHocRouteHierarchyRepository>().SetSelectedPlant("c-1", "p-1");
        Assert.True(await app.Get<IAssetsDownloader>().DownloadAssetsForPlant("p-1"));
    }

    [Fact]
    public async Task RootListsTheSelectedPlantsLocationsAndATapOpensTheirAssets()
    {
        await OnTab("tab_hierarchy", DownloadedPlant);
        await OnHost.Shows("Drying section", "PM3 Paper Machine");
        Assert.Contains("Pulp preparation", OnHost.Screen);

        await OnHost.TapRow("recycler_view", "Drying section");
        await OnHost.Shows("Dryer fan F-201");
        Assert.DoesNotContain("Refiner pump P-101", OnHost.Screen);
    }

    [Fact]
    public async Task SelectPlantListsTheServersPlantAndTheDownloadedOneBecomesSelected()
    {
        var app = await OnTab("tab_hierarchy");
        OnHost.Tap("selected_plant_layout");
        await OnHost.Shows("(Download)", "Available\n  Nordvik Mill\n  PM3 Paper Machine");

        await OnHost.TapRow("recycler_view", "PM3 Paper Machine", "ActionButton");
        await OnHost.Shows("Downloaded\n  PM3 Paper Machine");
        Assert.Equal("p-1", (await app.Get<ISQLiteAdHocRouteHierarchyRepository>().GetSelectedPlant("c-1")).Id);
        OnHost.Back();
        await OnHost.Shows("Pulp preparation", "Selected plant\n  PM3 Paper Machine");
    }

    [Fact]
    public async Task PlantDetailsShowThePlantUpdateItAndRemoveItsDownload()
    {
        var app = await OnTab("tab_hierarchy", DownloadedPlant);
        await OnHost.Shows("Drying section");
        OnHost.Tap("selected_plant_layout");
        await OnHost.Shows("Downloaded");
        await OnHost.TapRow("recycler_view", "PM3 Paper Machine", "InfoButton");
        await OnHost.Shows("Number of assets\n  2", "PM3 Paper Machine\n  Site\n  Nordvik Mill");

        // The fan is removed on the server; Update drops it.
        app.Backend.Data.Hierarchy.RemoveAll(n => n.Id is Seed.Asset2 or Seed.PtCurrent);
        OnHost.Tap("update_plant_button");
        await OnHost.Shows("Number of assets\n  1");

        OnHost.Tap("delete_plant_button");
        OnHost.Press(Android.Content.DialogButtonType.Positive);
        // Back on select plant, the plant is available for download again.
        await OnHost.Shows("(Download)");
        var repository = app.Get<ISQLiteAdHocRouteHierarchyRepository>();
        Assert.Empty(await repository.GetAssetsForPlant("p-1"));
        Assert.Null(await repository.GetSelectedPlant("c-1"));
    }

    [Fact]
    public async Task AssetsWaitingPopupOpensFromTheUploadIconThatShowsTheNumberWaiting()
    {
        try
        {
            await OnTab("tab_hierarchy", async app =>
            {
                // One ad hoc collection saved offline, waiting for its upload.
                Connectivity.NetworkAccess = NetworkAccess.None;
                var routes = app.Get<ISQLiteRoutesRepository>();
                await routes.AddOrUpdate(new Route { Id = "adhoc-1", Name = "Ad hoc", IsAdHoc = true });
                await routes.SetAdHocRouteSaved("adhoc-1");
            });
            await Wait.Until(() => Host.Texts(OnHost.View<Android.Widget.ImageView>("upload_image")).SequenceEqual(new[] { "1" }));
            OnHost.Tap("upload_image");
            await OnHost.Shows("-- popup\n    Waiting for upload\n    The measurements are uploaded when you are online.");
        }
        finally
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        }
    }

    [Fact]
    public async Task SelectAssetListsTheAssetsOfAScannedCodeAndThePickOpensIt()
    {
        var app = await OnTab("tab_routes", app =>
        {
            // The fan, under another location, carries the pump's code and is added to the pump round.
            var data = app.Backend.Data;
            data.Hierarchy.Single(n => n.Id == Seed.Asset2).Metadata = data.Hierarchy.Single(n => n.Id == Seed.Asset1).Metadata.ToList();
            data.Templates.Single(t => t.Id == "t-1").PointOrder.Add(new GraphQLPointOrder { Id = Seed.PtCurrent });
            return Task.CompletedTask;
        });
        await OnHost.Download();
        await OnHost.TapRow("recyclerView", "Pump P-101 round");
        // The list takes taps once loaded; its load ends by hiding the upload button (nothing collected).
        await Wait.Until(() => OnHost.Screen.Contains("Drying section") && !OnHost.Screen.Contains("(Upload)"));
        await OnHost.TapRow("fl_list", "Scan asset QR code");
        await OnHost.Until<QRScannerActivity>();
        await Wait.Until(() => MobileBarcodeScanner.Camera.Scanning);
        MobileBarcodeScanner.Camera.Show("QR-P101");

        await OnHost.Until<SelectAssetActivity>();
        await OnHost.Shows("This QR code is linked to 2 assets.", "Pulp preparation\n  Refiner pump P-101");
        Assert.Contains("Drying section\n  Dryer fan F-201", OnHost.Screen);
        await OnHost.TapRow("assetsRecyclerView", "Dryer fan F-201");
        await OnHost.Until<PointsActivity>();
        await OnHost.Shows("Dryer fan F-201");
        Assert.Equal(Seed.Asset2, app.Get<IPointsPagePayload>().AssetId);
    }

    // An asset of the selected plant starts an ad hoc collection; its summary shows the
    // point left out as skipped, and the save's popup closes on the asset's collected data.
    [Fact]
    public async Task AdHocCollectionOfAnAssetShowsTheSkippedPointOnItsSummaryAndIsSaved()
    {
        var app = await OnTab("tab_hierarchy", DownloadedPlant);
        await OnHost.TapRow("recycler_view", "Drying section");
        await OnHost.TapRow("recycler_view", "Dryer fan F-201");
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("asset_name_label")?.Text == "Dryer fan F-201");
        OnHost.Tap("collect_data_button");
        await OnHost.Until<PointsActivity>();
        await Wait.Until(() => OnHost.View<Android.Widget.TextView>("pointNameText")?.Text == "Fan motor current");

        // Next takes the tap once the page has loaded (it is disabled while the page loads).
        await Wait.Until(() => { var tapped = false; Host.Run(() => tapped = OnHost.View<Android.Views.View>("nextButton").PerformClick()); return tapped; });
        await OnHost.Shows("Fan motor current\n  Skipped");
        Assert.Contains("(Save)", OnHost.Screen);
        OnHost.Tap("saveButton");
        await OnHost.Shows("Measurements saved");
        Host.Run(() => Assert.True(Android.Widget.PopupWindow.Shown.Single().ContentView.FindViewById<Android.Views.View>(OnHost.Id("popupOkButton")).PerformClick()));
        await OnHost.Until<MainActivity>();

        // Closed on the asset's collected data: the collection is saved, with nothing measured to list.
        await OnHost.Shows("No collected data");
        await Wait.Until(() => OnHost.Top.Title == "Dryer fan F-201");
        var saved = Assert.Single(await app.Get<ISQLiteRoutesRepository>().GetAllRoutes(), r => r.IsAdHoc);
        Assert.True(saved.IsSaved);
    }
}
