/*
 * Selects the metric or imperial unit system.
 */
namespace BrilaNor.Core.Models;
public enum UnitTypes
{
    Metric,
    Imperial,
}
