/*
 * One node of an access hierarchy, with its parent id, its type as text and its label.
 */
namespace BrilaNor.Core.Models;

public class HierarchyAccessNode
{
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string NodeType { get; set; }
    public string Label { get; set; }
}
