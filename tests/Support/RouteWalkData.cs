using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Tests.Support;

/// <summary>
/// Helpers for the route-walk job tests (locations, assets, points, compliance).
/// </summary>
public static class RouteWalkData
{
    // Points and assets that store answers and compliance need the GUID ids the server gives them
    // (DefaultMeasurementService rejects other ids); TestData.Route's ids are plain names.
    public const string RouteId = "route-2", TemplateId = "template-2", FlocId = "floc-2";
    public const string AssetId = "6f1c2d9a-1111-4c1e-9a51-0c7c3e0a0001";
    public const string SingleChoicePointId = "6f1c2d9a-2222-4c1e-9a51-0c7c3e0a0002", MultiChoicePointId = "6f1c2d9a-3333-4c1e-9a51-0c7c3e0a0003";

    /// <summary>
    /// A second route of the signed-in user's plant with one asset and its two choice points, stored
    /// as the route download stores it; each answer has an alarm entry, in answer order.
    /// </summary>
    public static async Task GuidRoute(TestApp app)
    {
        SQLiteHierarchyNodeInternal Node(string id, string parent, NodeType type, string name, params string[] answers) => new()
        {
            Id = id, ParentId = parent, Type = type, Name = name, RouteTemplateId = TemplateId,
            FunctionalLocationId = type is NodeType.Asset or NodeType.Point ? FlocId : null,
            PointType = type == NodeType.Point ? PointType.InspectionPoint : null,
            MeasurementType = answers.Length == 2 ? MeasurementType.SingleChoice : answers.Length > 2 ? MeasurementType.MultiChoice : null,
            Answers = answers.Length > 0 ? answers.ToList() : null,
        };
        AlarmThreshold Alarm(string nodeId, params (string Answer, AlarmStatus Status, string Instruction)[] choices) => new()
        {
            NodeID = nodeId, Type = ThresholdType.INSPECTION,
            Choices = choices.Select(c => new InspectionChoice { NodeID = nodeId, Answer = c.Answer, Status = c.Status, Instruction = c.Instruction }).ToList(),
        };

        await app.Get<ISQLiteHierarchyRepository>().ReplaceRouteHierarchyNew(TemplateId, new List<SQLiteHierarchyNodeInternal>
        {
            Node(TestData.CompanyId, null, NodeType.Company, "Company"),
            Node(TestData.SiteId, TestData.CompanyId, NodeType.Site, "Site"),
            Node(TestData.PlantId, TestData.SiteId, NodeType.Plant, "Plant"),
            Node(FlocId, TestData.PlantId, NodeType.FunctionalLocation, "Conveyor"),
            Node(AssetId, FlocId, NodeType.Asset, "Belt drive"),
            Node(SingleChoicePointId, AssetId, NodeType.Point, "Belt condition", "Good", "Bad"),
            Node(MultiChoicePointId, AssetId, NodeType.Point, "Findings", "Noise", "Leak", "Heat"),
        });
        await app.Get<ISQLiteAlarmThresholdRepository>().BulkInsert(new[]
        {
            Alarm(SingleChoicePointId, ("Good", AlarmStatus.GOOD, null), ("Bad", AlarmStatus.DANGER, "Stop the belt")),
            Alarm(MultiChoicePointId, ("Noise", AlarmStatus.GOOD, null), ("Leak", AlarmStatus.ALERT, "Tighten the seal"), ("Heat", AlarmStatus.GOOD, null)),
        }, TemplateId, true);
        await app.Get<ISQLiteRoutesRepository>().AddOrUpdate(new Route
        {
            Id = RouteId, Name = "Belt round", TemplateId = TemplateId, IsNew = true,
            DueDate = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds(), Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        });
        await app.Get<ISQLiteRoutePointRepository>().SetRoutePointIds(RouteId, new[] { SingleChoicePointId, MultiChoicePointId });
    }

    /// <summary>Waits for work a presenter starts without returning it (async void, queued saves).</summary>
    public static Task Until(Func<bool> condition, int timeoutMs = 5000) => Until(() => Task.FromResult(condition()), timeoutMs);

    public static async Task Until(Func<Task<bool>> condition, int timeoutMs = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!await condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for the presenter");
            await Task.Delay(10);
        }
    }

    /// <summary>
    /// Opens the points page on a point as the assets-and-points screen does; the page fills the
    /// point's payload for the point screen.
    /// </summary>
    public static async Task<PointsPresenter> OpenPoint(TestApp app, string flocId, string routeId, string assetId, string pointId)
    {
        var payload = app.Get<IPointsPagePayload>();
        payload.Populate(flocId, routeId);
        payload.GoToPoint(pointId, assetId);
        var points = new PointsPresenter(FakeView.Create<INodesView>().View);
        await points.InitView();
        return points;
    }
}
