/*
 * Hierarchy entry with node id, parent node id, name and node type, all optional.
 */
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Models
{
    public interface IHierarchyAccess
    {
        string? NodeId { get; set; }
        string? ParentNodeId { get; set; }
        string? Name { get; set; }
        NodeType? NodeType { get; set; }
    }
}
