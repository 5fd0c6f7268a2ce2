/*
 * Holds one asset node of an ad hoc route: its id, parent link, node type, creation time, display
 * text, position and optional criticality.
 */
namespace BrilaNor.Core.Models;

public class AdHocRouteAsset
{
    public string Id { get; set; }

    public string ParentId { get; set; }

    public SQLite.NodeType NodeType { get; set; }

    public string CreatedAt { get; set; }

    public string Label { get; set; }

    public string Description { get; set; }

    public string Position { get; set; }

    public Criticality? Criticality { get; set; }
}
