/*
 * Compliance categories: none, not monitored, out of service.
 */
namespace BrilaNor.Core.Models
{
    public enum ComplianceCategory
    {
        NONE,
        NOT_MONITORED,
        OUT_OF_SERVICE,
    }
}
