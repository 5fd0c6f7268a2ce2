namespace BrilaNor.Core.Presenters;

using BrilaNor.Core.ViewHelpers;

/// <summary>
/// Passes one multinode to the next screen; Clear drops it afterwards.
/// </summary>
public interface IMultiNodePayload
{
    MultiNode MultiNode { get; }
    void Populate(MultiNode multiNode);
    void Clear();
}
