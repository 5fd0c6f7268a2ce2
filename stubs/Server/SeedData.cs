// Stand-in for the app's backend: the data it serves, read from a JSON file (seed.json). The field
// names are those of the core's wire classes; the few extra fields say who sees what.
using System.Text.Json;
using System.Text.Json.Nodes;
using BrilaNor.Core.Api.AppVersion;
using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Models;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.StubServer;

/// <summary>
/// Everything the stand-in knows. Handlers change it as the app posts (passwords, route statuses,
/// QR codes, tickets); tests may change it too, between requests.
/// </summary>
public class SeedData
{
    /// <summary>
    /// Companies, sites and plants, linked by ParentId.
    /// </summary>
    public List<HierarchyAccessNode> AccessNodes { get; set; } = new();
    public List<SeedUser> Users { get; set; } = new();
    /// <summary>
    /// Functional locations (ParentId = a plant), assets, measurement locations and points.
    /// </summary>
    public List<GraphQLNodeV2> Hierarchy { get; set; } = new();
    public List<SeedTemplate> Templates { get; set; } = new();
    public List<SeedInstance> Instances { get; set; } = new();
    /// <summary>
    /// Earlier values of points, for the trend (graph points).
    /// </summary>
    public List<SeedMeasurement> Measurements { get; set; } = new();
    public AppVersionApi.AppVersionResponse AppVersion { get; set; }
    public GetQcFirmwareInfo QcFirmware { get; set; }
    public JsonObject FeatureFlags { get; set; } = new();
    public List<SeedArticle> Articles { get; set; } = new();
    public List<Section> Sections { get; set; } = new();
    public List<SeedTicket> Tickets { get; set; } = new();

    /// <summary>
    /// Relative times (DueInDays, CreatedDaysAgo, DaysAgo) are turned into dates from now, so the
    /// data does not go stale.
    /// </summary>
    public static SeedData Load(string path)
    {
        var data = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path), BackendServer.JsonOptions);
        var now = DateTimeOffset.UtcNow;
        foreach (var instance in data.Instances)
        {
            if (instance.DueInDays is { } due) instance.DueDate = now.AddDays(due).ToString("o");
            if (instance.CreatedDaysAgo is { } created) instance.CreatedAt = now.AddDays(-created).ToString("o");
        }
        foreach (var measurement in data.Measurements)
        {
            if (measurement.DaysAgo is { } ago) measurement.Timestamp = now.AddDays(-ago).ToUnixTimeMilliseconds();
        }
        return data;
    }
}

/// <summary>
/// A user of the sign-in stand-in. Access lists the access nodes (companies, sites, plants) the
/// user sees, with everything below them. Challenge, when set (e.g. "NEW_PASSWORD_REQUIRED"), is
/// answered to sign-in instead of tokens until the user completes it.
/// </summary>
public class SeedUser
{
    public string Id { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public string Status { get; set; }
    public string CompanyId { get; set; }
    public List<string> Access { get; set; } = new();
    public string Challenge { get; set; }
}

/// <summary>
/// A route template of a plant; Rewalkable ones are sent as rewalkables.
/// </summary>
public class SeedTemplate : GraphQLTemplate
{
    public string PlantId { get; set; }
    public bool Rewalkable { get; set; }
}

/// <summary>
/// A route instance. Without PointOrder it takes its template's; without AssignedTo every user
/// who sees the plant gets it.
/// </summary>
public class SeedInstance : GraphQLInstance
{
    public double? DueInDays { get; set; }
    public double? CreatedDaysAgo { get; set; }
    public List<string> AssignedTo { get; set; }
}

public class SeedMeasurement : MeasurementRequest
{
    public double? DaysAgo { get; set; }
}

/// <summary>
/// Body is the article's page, served at its html_url.
/// </summary>
public class SeedArticle : KnowledgeArticle
{
    public string Body { get; set; }
}

/// <summary>
/// A support request of UserId with its comments.
/// </summary>
public class SeedTicket : ZendeskTicket
{
    public string UserId { get; set; }
    public List<TicketComment> Comments { get; set; } = new();
}
