/*
 * Plain data holder for a name, a description and an FlcId.
 */
namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class HierarchyFlcViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string FlcId { get; set; }
    }
}
