using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// The ad hoc collection's rules the screen test (Screens/HierarchyScreenTests) does not take: a measured ad hoc
// collection takes the point's copied threshold and is listed in the asset's status; a plant whose
// access was removed is unselected with one alert.
public class HierarchyTests
{
    /// <summary>
    /// The selected plant (plant-1) as a plant download leaves it: the plant list from the access
    /// list (offline), then the plant's nodes as the asset download converts and stores them. A
    /// location without assets, and one with the asset "Feed pump": a numeric point under the
    /// measurement location "Drive end" and a single-choice point on the asset itself.
    /// </summary>
    private static async Task Plant(TestApp app)
    {
        Connectivity.NetworkAccess = NetworkAccess.None;
        try { await app.Get<IPlantDownloader>().FetchPlants(TestData.CompanyId); }
        finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }
        var repository = app.Get<ISQLiteAdHocRouteHierarchyRepository>();
        await repository.SetSelectedPlant(TestData.CompanyId, TestData.PlantId);

        var nodes = new List<GraphQLNodeV2>
        {
            new() { Id = "fl-empty", ParentId = TestData.PlantId, Type = "functional_location", Label = "Empty hall" },
            new() { Id = "fl-boiler", ParentId = TestData.PlantId, Type = "functional_location", Label = "Boiler house" },
            new() { Id = "as-pump", ParentId = "fl-boiler", Type = "asset", Label = "Feed pump", Description = "FP-1", Criticality = "high" },
            new() { Id = "ml-drive", ParentId = "as-pump", Type = "measurement_location", Label = "Drive end", Position = 1 },
            new() { Id = Seed.PtTemp, ParentId = "ml-drive", Type = "measurement_point", Label = "Temperature", MeasurementType = "numeric", Unit = "C",
                    Alarm = new GraphQLAlarm { Type = "OVERALL_IN_WINDOW", InnerLow = 10, InnerHigh = 80 } },
            new() { Id = "pt-seal", ParentId = "as-pump", Type = "inspection_point", Label = "Seal", InspectionType = "single_choice", Position = 2,
                    Choices = new() { new GraphQLChoice { Answer = "Dry", Status = "GOOD" }, new GraphQLChoice { Answer = "Leaking", Status = "DANGER" } } },
        };
        await repository.InsertOrReplace(nodes.Where(n => n.Type == "functional_location").Select(n => n.ToFunctionalLocation()), TestData.PlantId);
        await repository.InsertOrReplace(nodes.Where(n => n.Type == "asset").Select(n => n.ToAsset()), TestData.PlantId);
        var mls = nodes.Where(n => n.Type == "measurement_location").Select(n => n.ToMeasurementLocation()).ToList();
        await repository.InsertOrReplace(mls, TestData.PlantId);
        await repository.InsertOrReplace(nodes.Where(n => n.IsPoint()).Select(n => n.ToPoint(
            mls.FirstOrDefault(ml => ml.Id == n.ParentId) is { } ml ? (ml.Id, ml.Position) : null)));
        await repository.SetLastDownloadedUtcNow(TestData.PlantId);
    }

    [Fact]
    public async Task MeasuredAdHocCollectionTakesTheCopiedThresholdAndIsListedInTheAssetsStatus()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await Plant(app);
        app.Get<IHierarchyAssetPayload>().Populate("as-pump");
        var (assetView, assetScreen) = FakeView.Create<IHierarchyAssetView>();
        var asset = new HierarchyAssetPresenter(assetView);
        await asset.Populate();

        // Collect: an ad hoc route over the asset's points opens on the first point.
        asset.OnCollectDataButtonTapped();
        await Until(() => assetScreen.Of(nameof(IHierarchyAssetView.NavigateToMeasurementView)).Count == 1);
        var points = app.Get<IPointsPagePayload>();
        Assert.Equal(new[] { Seed.PtTemp, "pt-seal" }, await app.Get<ISQLiteRoutePointRepository>().GetRoutePointIds(points.RouteId));

        // The temperature point is measured as the numeric point screen stores it (alarm from the
        // copied threshold); the seal is skipped.
        var alarm = await app.Get<IAlarmService>().CalculateAlarmStatus(Seed.PtTemp, points.RouteId, 95);
        Assert.NotEqual(AlarmStatus.NOT_CONFIGURED, alarm);
        await app.Get<IMeasurementService>().SetNumericMeasurement(Seed.PtTemp, points.RouteId, 95, "C", alarm);
        var (summaryView, summaryScreen) = FakeView.Create<IHierarchySummaryView>();
        var summary = new HierarchySummaryPresenter(summaryView);
        await summary.Populate();
        var rows = summaryScreen.Last<List<SummaryMeasurement>>(nameof(IHierarchySummaryView.SetSummary));
        Assert.Equal(new[] { ("Drive end", false, alarm), ("Seal", true, AlarmStatus.NOT_CONFIGURED) },
            rows.Select(r => (r.Name, r.Skipped, r.AlarmStatus)));
        summary.OnSaveTapped();
        await Until(() => summaryScreen.Of(nameof(IHierarchySummaryView.ShowMeasurementsSavedPopup)).Count == 1);

        var (statusView, statusScreen) = FakeView.Create<IHierarchyStatusView>();
        await new HierarchyStatusPresenter(statusView).Populate();
        Assert.Equal(points.RouteId, Assert.Single(statusScreen.Last<List<AdHocRouteStatus>>(nameof(IHierarchyStatusView.SetRouteStatuses))).RouteId);
        await asset.Populate();
        Assert.Equal("1", assetScreen.Last<List<AssetDetailsSectionViewModel>>(nameof(IHierarchyAssetView.SetSection))[0].RowViewModels.Single().Value.Key);
    }

    [Fact]
    public async Task PlantWhoseAccessWasRemovedIsUnselectedWithOneAlert()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await Plant(app);
        // A later access list (sign-in refresh) no longer holds the plant.
        await app.Get<ISQLiteHierarchyAccessRepository>().InsertOrReplace(new Action<IHierarchyAccess>[]
        {
            a => { a.NodeId = TestData.CompanyId; a.Name = "Company"; a.NodeType = NodeType.Company; },
        }, true);

        var (view, screen) = FakeView.Create<IHierarchyFunctionalLocationsView>();
        var presenter = new HierarchyFunctionalLocationsPresenter(view);
        await presenter.Populate();
        await presenter.Populate();

        Assert.Empty(screen.Last<List<HierarchyFlcViewModel>>(nameof(IHierarchyFunctionalLocationsView.SetFlcs)));
        Assert.Single(screen.Of(nameof(IHierarchyFunctionalLocationsView.ShowAlert)));
        Assert.Equal(2, screen.Of(nameof(IHierarchyFunctionalLocationsView.SetSelectedPlantPlaceholder)).Count);
        Assert.Null(await app.Get<ISQLiteAdHocRouteHierarchyRepository>().GetSelectedPlant(TestData.CompanyId));
    }
}
