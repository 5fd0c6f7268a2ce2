/*
 * Represents one selectable node in a filter tree, linked to its parent and company, with a depth
 * level.
 */
namespace BrilaNor.Core.Models;

public class FilterItem
{
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string CompanyId { get; set; }
    public string DisplayName { get; set; }
    public int Level { get; set; }
    public bool Selected { get; set; }

    /// <summary>
    /// Copies each field, so toggling Selected on the copy leaves the original item unchanged.
    /// </summary>
    public FilterItem Copy()
    {
        return new FilterItem
        {
            Id = Id,
            ParentId = ParentId,
            CompanyId = CompanyId,
            DisplayName = DisplayName,
            Level = Level,
            Selected = Selected
        };
    }
} 
