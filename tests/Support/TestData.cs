using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Tests.Support;

/// <summary>
/// Data the tests put on the device through the app's repositories: a user who signed in before,
/// and one route: company / site / plant / functional location / asset, with a numeric, a
/// single-choice and a multi-choice point.
/// </summary>
public static class TestData
{
    public const string Email = "inspector@example.test";
    public const string CompanyId = "company-1", SiteId = "site-1", PlantId = "plant-1";
    public const string FlocId = "floc-1";
    // Assets and points carry the GUID ids the backend gives them; the measurement service takes no other.
    public const string AssetId = "6f1c2d9a-1111-4c1e-9a51-0c7c3e0a0001";
    public const string NumericPointId = "6f1c2d9a-4444-4c1e-9a51-0c7c3e0a0004";
    public const string SingleChoicePointId = "6f1c2d9a-2222-4c1e-9a51-0c7c3e0a0002", MultiChoicePointId = "6f1c2d9a-3333-4c1e-9a51-0c7c3e0a0003";
    public const string TemplateId = "template-1", RouteId = "route-1";

    /// <summary>
    /// A user stored as an earlier sign-in leaves it (user row, active user name, user tables,
    /// access to one company), whose session is then resumed as at start.
    /// </summary>
    public static async Task SignedInUser(TestApp app)
    {
        var user = new SQLiteUser { Id = "user-1", Username = Email, Email = Email, FirstName = "Ina", LastName = "Spector" };
        await app.Get<ISQLiteUserRepository>().CreateUser(user);
        await app.Get<ISQLiteSettingsRepository>().SetActiveUsername(Email);
        app.Get<ISessionUserService>().SetActiveUser(user, app.Get<Foundation.ILogger>());
        await app.Get<ISQLiteDatabaseCreationService>().CreateUserTables();
        await app.Get<ISQLiteHierarchyAccessRepository>().InsertOrReplace(new Action<IHierarchyAccess>[]
        {
            a => { a.NodeId = CompanyId; a.Name = "Company"; a.NodeType = NodeType.Company; },
            a => { a.NodeId = SiteId; a.ParentNodeId = CompanyId; a.Name = "Site"; a.NodeType = NodeType.Site; },
            a => { a.NodeId = PlantId; a.ParentNodeId = SiteId; a.Name = "Plant"; a.NodeType = NodeType.Plant; },
        }, true);
        await app.Get<IUserSettings>().SetSelectedCompany(CompanyId, "Company");
        await app.Get<IAuthService>().ResumeUserSession();
    }

    /// <summary>
    /// One route instance of one template, stored as the route download stores it. The numeric
    /// point's window 2..8 mm/s is the danger zone, 8 and above alert (OVERALL_IN_WINDOW); the
    /// choice points alarm on "Bad" (danger) and "Leak" (alert), each answer with its entry.
    /// </summary>
    public static async Task Route(TestApp app, long dueDate = 0)
    {
        SQLiteHierarchyNodeInternal Node(string id, string parent, NodeType type, string name) => new()
        {
            Id = id, ParentId = parent, Type = type, Name = name, RouteTemplateId = TemplateId,
            FunctionalLocationId = type is NodeType.Asset or NodeType.Point ? FlocId : null,
        };

        var numeric = Node(NumericPointId, AssetId, NodeType.Point, "Bearing temperature");
        numeric.PointType = PointType.MeasurementPoint;
        numeric.MeasurementType = MeasurementType.Numeric;
        numeric.Unit = "mm/s";
        var single = Node(SingleChoicePointId, AssetId, NodeType.Point, "Belt condition");
        single.PointType = PointType.InspectionPoint;
        single.MeasurementType = MeasurementType.SingleChoice;
        single.Answers = new List<string> { "Good", "Bad" };
        var multi = Node(MultiChoicePointId, AssetId, NodeType.Point, "Findings");
        multi.PointType = PointType.InspectionPoint;
        multi.MeasurementType = MeasurementType.MultiChoice;
        multi.Answers = new List<string> { "Noise", "Leak", "Heat" };

        await app.Get<ISQLiteHierarchyRepository>().ReplaceRouteHierarchyNew(TemplateId, new List<SQLiteHierarchyNodeInternal>
        {
            Node(CompanyId, null, NodeType.Company, "Company"),
            Node(SiteId, CompanyId, NodeType.Site, "Site"),
            Node(PlantId, SiteId, NodeType.Plant, "Plant"),
            Node(FlocId, PlantId, NodeType.FunctionalLocation, "Pump station"),
            Node(AssetId, FlocId, NodeType.Asset, "Pump 1"),
            numeric, single, multi,
        });
        await app.Get<ISQLiteAlarmThresholdRepository>().BulkInsert(new[]
        {
            new AlarmThreshold { NodeID = NumericPointId, Type = ThresholdType.OVERALL_IN_WINDOW, InnerLow = 2, InnerHigh = 8 },
            Choices(SingleChoicePointId, ("Good", AlarmStatus.GOOD, null), ("Bad", AlarmStatus.DANGER, "Stop the belt")),
            Choices(MultiChoicePointId, ("Noise", AlarmStatus.GOOD, null), ("Leak", AlarmStatus.ALERT, "Tighten the seal"), ("Heat", AlarmStatus.GOOD, null)),
        }, TemplateId, true);
        await app.Get<ISQLiteRoutesRepository>().AddOrUpdate(new Route
        {
            Id = RouteId, Name = "Morning round", TemplateId = TemplateId, IsNew = true,
            DueDate = dueDate == 0 ? DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds() : dueDate,
            Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        });
        await app.Get<ISQLiteRoutePointRepository>().SetRoutePointIds(RouteId, new[] { NumericPointId, SingleChoicePointId, MultiChoicePointId });
    }

    private static AlarmThreshold Choices(string nodeId, params (string Answer, AlarmStatus Status, string Instruction)[] choices) => new()
    {
        NodeID = nodeId, Type = ThresholdType.INSPECTION,
        Choices = choices.Select(c => new InspectionChoice { NodeID = nodeId, Answer = c.Answer, Status = c.Status, Instruction = c.Instruction }).ToList(),
    };
}
