/*
 * A payload carrying one MultiNode, set by Populate and dropped by Clear. Empty sub-interfaces
 * give each point screen its own payload type with the same members.
 */
namespace BrilaNor.Core.Presenters;

using BrilaNor.Core.ViewHelpers;

public interface IMultiNodePayload
{
    MultiNode MultiNode { get; }
    void Populate(MultiNode multiNode);
    void Clear();
}

public interface INumericPointPayload : IMultiNodePayload { }

public interface IPointSingleChoicePayload : IMultiNodePayload { }

public interface IPointMultipleChoisePayload : IMultiNodePayload { }

public interface ILubricationPointPayload : IMultiNodePayload { }
