using System.Collections.Generic;

namespace BrilaNor.Core.Api.GraphQL
{
    /// <summary>
    /// Routes of one plant: the hierarchy nodes they use, the route instances and the templates
    /// that can be walked again.
    /// </summary>
    public class RoutesResponseV2
    {
        public List<GraphQLNodeV2> Hierarchy { get; set; }
        public List<GraphQLInstance> Instances { get; set; }
        public List<GraphQLTemplate> Rewalkables { get; set; }
    }

    /// <summary>
    /// DueDate and CreatedAt are date texts; Status is the wire status (e.g. "SENT").
    /// </summary>
    public class GraphQLInstance
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TemplateId { get; set; }
        public string DueDate { get; set; }
        public string CreatedAt { get; set; }
        public string Status { get; set; }
        public List<GraphQLPointOrder>? PointOrder { get; set; }
    }

    public class GraphQLTemplate
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<GraphQLPointOrder>? PointOrder { get; set; }
    }

    /// <summary>
    /// One point of a route, in walking order.
    /// </summary>
    public class GraphQLPointOrder
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Key/value tag of a node, e.g. "customNodeId".
    /// </summary>
    public class GraphQLMetadata
    {
        public string Key { get; set; }
        public string? Value { get; set; }
    }

    public class GraphQLFeatureFlags
    {
    }
}
