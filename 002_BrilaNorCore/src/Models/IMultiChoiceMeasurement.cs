/*
 * Describes a measurement that records several chosen answers as a string array.
 */
namespace BrilaNor.Core.Models;
public interface IMultiChoiceMeasurement : IMeasurement, IBraretoMeasurement
{
    public string[] Answers { get; set; }
}
