/*
 * Criticality levels ordered high, medium, low.
 */
namespace BrilaNor.Core.Models
{
    public enum Criticality
    {
        High,
        Medium,
        Low
    }
}
