/*
 * Carries one MultiNode for a vibration point, set by Populate and dropped by Clear; it has
 * IMultiNodePayload's members but is a separate type.
 */
namespace BrilaNor.Core.Presenters;

using BrilaNor.Core.ViewHelpers;

public interface IVibrationPointPayload
{
    MultiNode MultiNode { get; }
    void Populate(MultiNode multiNode);
    void Clear();
}
