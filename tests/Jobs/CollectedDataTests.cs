using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J18: the collected data of a measurement location, one row per point with value and alarm; a
// confirmed delete removes the location's measurements and closes the screen.
public class CollectedDataTests
{
    const string MlId = "6f1c2d9a-5555-4c1e-9a51-0c7c3e0a0005", VelocityId = "6f1c2d9a-6666-4c1e-9a51-0c7c3e0a0006",
        EnvelopeId = "6f1c2d9a-7777-4c1e-9a51-0c7c3e0a0007", TemperatureId = "6f1c2d9a-8888-4c1e-9a51-0c7c3e0a0008";

    [Fact]
    public async Task CollectedDataShowsEachPointsValueAndAlarmAndDeleteRemovesThem()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await MeasurementLocationRoute(app);
        var measurements = app.Get<IMeasurementService>();
        await measurements.SaveMeasurement(await measurements.CreateMeasurement(VelocityId, TestData.RouteId, 5.0, 1480, MeasurementType.Velocity, null, null, "QC-1", false));
        await measurements.SaveMeasurement(await measurements.CreateMeasurement(EnvelopeId, TestData.RouteId, 1.25, 1480, MeasurementType.Envelope3, null, null, "QC-1", false));
        await measurements.SaveMeasurement(await measurements.CreateTemperatureMeasurement(TemperatureId, TestData.RouteId, 41.5, "QC-1"));
        await RouteWalkData.OpenPoint(app, TestData.FlocId, TestData.RouteId, TestData.AssetId, VelocityId);
        var (view, screen) = FakeView.Create<ICollectedDataView>();

        var presenter = new MeasurementLocationDataPresenter(view, false);
        presenter.InitView();
        await presenter.Populate();
        presenter.ConnectListeners();

        Assert.Equal("Motor DE", screen.Last<string>(nameof(ICollectedDataView.SetTitle)));
        var rows = Assert.Single(screen.Last<List<List<MeasurementViewModel>>>(nameof(ICollectedDataView.SetMeasurements)));
        Assert.Equal(new[] { ("5 mm/s", ThresholdLevels.Alert), ("1.25 gE", ThresholdLevels.Good), ("41.5 °C", ThresholdLevels.Good) },
            rows.Select(r => (r.StringValue, r.AlarmLevel)));
        Assert.Single(screen.Of(nameof(ICollectedDataView.ShowDeleteAndContinueButtons)));

        presenter.DeleteTapped();
        screen.Last<Action<bool>>(nameof(ICollectedDataView.ConfirmDeleteMeasurements))(true);

        await Until(() => screen.Of(nameof(ICollectedDataView.Close)).Count > 0);
        Assert.Equal(CollectedDataViewAction.MeasurementDeleted, screen.Last<CollectedDataViewAction>(nameof(ICollectedDataView.Close)));
        Assert.False(await app.Get<ISQLiteMeasurementRepository>().HasMeasurements(TestData.RouteId));
    }

    /// <summary>
    /// A route whose asset has one measurement location with velocity, envelope and temperature
    /// points, stored as the route download stores them (location id and position on the points).
    /// </summary>
    static async Task MeasurementLocationRoute(TestApp app)
    {
        SQLiteHierarchyNodeInternal Node(string id, string parent, NodeType type, string name, MeasurementType? mt = null, string unit = null) => new()
        {
            Id = id, ParentId = parent, Type = type, Name = name, RouteTemplateId = TestData.TemplateId, MeasurementType = mt, Unit = unit,
            PointType = type == NodeType.Point ? PointType.MeasurementPoint : null,
            FunctionalLocationId = type is NodeType.Asset or NodeType.Point or NodeType.MeasurementLocation ? TestData.FlocId : null,
            LocationId = type == NodeType.Point ? MlId : null, Position = type is NodeType.Point or NodeType.MeasurementLocation ? 1 : null,
            QuickCollectTag = type == NodeType.Point ? "__quickCollect_point-ml-1" : null,
        };
        await app.Get<ISQLiteHierarchyRepository>().ReplaceRouteHierarchyNew(TestData.TemplateId, new List<SQLiteHierarchyNodeInternal>
        {
            Node(TestData.CompanyId, null, NodeType.Company, "Company"), Node(TestData.SiteId, TestData.CompanyId, NodeType.Site, "Site"),
            Node(TestData.PlantId, TestData.SiteId, NodeType.Plant, "Plant"), Node(TestData.FlocId, TestData.PlantId, NodeType.FunctionalLocation, "Pump station"),
            Node(TestData.AssetId, TestData.FlocId, NodeType.Asset, "Pump 1"), Node(MlId, TestData.AssetId, NodeType.MeasurementLocation, "Motor DE"),
            Node(VelocityId, MlId, NodeType.Point, "Motor DE velocity", MeasurementType.Velocity, "mm/s"),
            Node(EnvelopeId, MlId, NodeType.Point, "Motor DE envelope", MeasurementType.Envelope3, "gE"),
            Node(TemperatureId, MlId, NodeType.Point, "Motor DE temperature", MeasurementType.Temperature, "C"),
        });
        await app.Get<ISQLiteAlarmThresholdRepository>().BulkInsert(new[]
        {
            new AlarmThreshold { NodeID = VelocityId, InnerHigh = 4.5, OuterHigh = 7.1 },
            new AlarmThreshold { NodeID = EnvelopeId, InnerHigh = 3, OuterHigh = 6 },
            new AlarmThreshold { NodeID = TemperatureId, InnerHigh = 75, OuterHigh = 90 },
        }, TestData.TemplateId, true);
        await app.Get<ISQLiteRoutesRepository>().AddOrUpdate(new Route
        {
            Id = TestData.RouteId, Name = "Morning round", TemplateId = TestData.TemplateId, IsNew = true,
            DueDate = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds(), Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        });
        await app.Get<ISQLiteRoutePointRepository>().SetRoutePointIds(TestData.RouteId, new[] { VelocityId, EnvelopeId, TemperatureId });
    }
}
