/*
 * Describes a measurement that records one chosen answer string.
 */
namespace BrilaNor.Core.Models;
public interface ISingleChoiceMeasurement : IMeasurement, IBraretoMeasurement
{
    string Answer { get; set; }
}
