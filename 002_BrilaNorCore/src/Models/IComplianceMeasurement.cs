/*
 * Measurement that also carries a node id and a compliance status string.
 */
namespace BrilaNor.Core.Models
{
    /// <summary>
    /// Compliance Measurement
    /// </summary>
    public interface IComplianceMeasurement : IMeasurement
    {
        public string? NodeID { get; set; }
        public string? ComplianceStatus { get; set; }
    }
}
