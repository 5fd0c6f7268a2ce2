/*
 * Describes a measurement that holds one numeric value and its unit string.
 */
namespace BrilaNor.Core.Models;
public interface INumericValueMeasurement : IMeasurement, IBraretoMeasurement
{
    public double Value { get; set; }
    public string Unit { get; set; }
}
