/*
 * Compliance status with an id, optional name and a category.
 */
namespace BrilaNor.Core.Models
{
    public interface IComplianceStatus
    {
        public string Id { get; set; }
        public string? Name { get; set; }
        public ComplianceCategory Category { get; set; } 
    }
}
