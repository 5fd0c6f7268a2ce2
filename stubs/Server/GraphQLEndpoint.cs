// Stand-in for the app's backend: the GraphQL endpoint (POST {BRILANOR_BACKEND_URL}/api/graphql).
// It answers by operationName, not by parsing the query: access list, subtree, routes, flags.
using System.Text.Json;
using System.Text.RegularExpressions;
using BrilaNor.Core.Api.GraphQL;

namespace BrilaNor.StubServer;

internal static class GraphQLEndpoint
{
    public static void Map(RouteGroupBuilder api, BackendServer server)
    {
        api.MapPost("/graphql", (HttpContext context, GraphQLRequest request) =>
        {
            var user = BackendServer.User(context);
            // Without an operationName, the name after "query" in the query text is used.
            var operation = request.OperationName ?? Regex.Match(request.Query ?? "", @"^\s*(?:query|mutation)\s+(\w+)").Groups[1].Value;
            lock (server.Sync)
            {
                switch (operation)
                {
                    case "loginGetAccessList":
                    case "hierarchyGetAccessList":
                        return Data("accessList", server.AccessList(user));
                    case "getSubtreeV2":
                        return Subtree(context, server, user, request);
                    case "getRoutesV2":
                        return Routes(context, server, user, request);
                    case "getFeatureFlags":
                        return Data("featureFlags", server.Data.FeatureFlags);
                    default:
                        return Errors($"unknown operation '{operation}'");
                }
            }
        });
    }

    /// <summary>
    /// The nodes below nodeId (a plant, site or company, or a hierarchy node, then with itself).
    /// </summary>
    private static IResult Subtree(HttpContext context, BackendServer server, SeedUser user, GraphQLRequest request)
    {
        var nodeId = request.Variable("nodeId");
        var nodes = server.Nodes();
        var isAccessNode = server.Data.AccessNodes.Any(n => n.Id == nodeId);
        if (nodeId == null || !isAccessNode && !nodes.ContainsKey(nodeId)) return Errors($"node '{nodeId}' not found");
        if (!server.CanSee(user, nodeId, nodes)) return Errors($"no access to node '{nodeId}'");

        var subtree = server.Data.Hierarchy.Where(n => n.Id == nodeId || server.Ancestry(n.ParentId, nodes).Contains(nodeId));
        return Data("subtree", Answer(context, subtree, request));
    }

    /// <summary>
    /// The open route instances of a plant for the user, its rewalkable templates and the nodes
    /// their points stand under.
    /// </summary>
    private static IResult Routes(HttpContext context, BackendServer server, SeedUser user, GraphQLRequest request)
    {
        var plantId = request.Variable("plantId");
        if (plantId == null || !server.Data.AccessNodes.Any(n => n.Id == plantId && n.NodeType == "plant")) return Errors($"plant '{plantId}' not found");
        if (!server.VisibleAccessNodes(user).Contains(plantId)) return Errors($"no access to plant '{plantId}'");

        var instances = server.OpenRoutes(user, plantId).Select(r => new GraphQLInstance
        {
            Id = r.Instance.Id,
            Name = r.Instance.Name,
            TemplateId = r.Instance.TemplateId,
            DueDate = r.Instance.DueDate,
            CreatedAt = r.Instance.CreatedAt,
            Status = r.Instance.Status,
            PointOrder = r.Instance.PointOrder ?? r.Template.PointOrder
        }).ToList();
        var rewalkables = server.Data.Templates.Where(t => t.Rewalkable && t.PlantId == plantId)
            .Select(t => new GraphQLTemplate { Id = t.Id, Name = t.Name, PointOrder = t.PointOrder }).ToList();

        var nodes = server.Nodes();
        var used = instances.SelectMany(i => i.PointOrder ?? new()).Concat(rewalkables.SelectMany(t => t.PointOrder ?? new()))
            .SelectMany(p => server.Ancestry(p.Id, nodes)).ToHashSet();
        // The company, site and plant above the points come as nodes too (the app's route list
        // filter and company image cleanup read them from the route hierarchy).
        var accessNodes = server.Data.AccessNodes.Where(n => used.Contains(n.Id))
            .Select(n => new GraphQLNodeV2 { Id = n.Id, ParentId = n.ParentId, Type = n.NodeType, Label = n.Label });
        return Data("routes", new RoutesResponseV2
        {
            Hierarchy = Answer(context, accessNodes.Concat(server.Data.Hierarchy.Where(n => used.Contains(n.Id))), request),
            Instances = BackendServer.Copy(instances),
            Rewalkables = BackendServer.Copy(rewalkables)
        });
    }

    /// <summary>
    /// Copies of the nodes; asset images and additional files only when the variables ask for
    /// them, with absolute URLs.
    /// </summary>
    private static List<GraphQLNodeV2> Answer(HttpContext context, IEnumerable<GraphQLNodeV2> nodes, GraphQLRequest request)
    {
        var assetImages = request.Flag("assetImages");
        var additionalFiles = request.Flag("additionalFiles");
        var copy = BackendServer.Copy(nodes.ToList());
        foreach (var node in copy)
        {
            if (!assetImages) node.AssetImage = null;
            else if (node.AssetImage != null) node.AssetImage.ContentUrl = BackendServer.Absolute(context, node.AssetImage.ContentUrl);
            node.AdditionalFiles = additionalFiles && node.AdditionalFiles != null ? InspectEndpoints.Files(context, node.AdditionalFiles) : null;
        }
        return copy;
    }

    private static IResult Data(string field, object value) =>
        BackendServer.Json(new Dictionary<string, object> { ["data"] = new Dictionary<string, object> { [field] = value } });

    private static IResult Errors(string message) =>
        BackendServer.Json(new Dictionary<string, object> { ["errors"] = new[] { new Dictionary<string, string> { ["message"] = message } } });

    internal class GraphQLRequest
    {
        public string OperationName { get; set; }
        public string Query { get; set; }
        public JsonElement Variables { get; set; }

        public string Variable(string name) =>
            Find(name) is { ValueKind: JsonValueKind.String } value ? value.GetString() : null;

        public bool Flag(string name) => Find(name) is { ValueKind: JsonValueKind.True };

        private JsonElement? Find(string name) => Variables.ValueKind == JsonValueKind.Object
            ? Variables.EnumerateObject().Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Select(p => (JsonElement?)p.Value).FirstOrDefault()
            : null;
    }
}
