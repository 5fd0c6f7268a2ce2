/*
 * Holds the selected MultiNode so the next page can read it: Populate stores the node and Clear
 * resets it to null. The empty subclasses only add a payload interface for each point type, so
 * each page can resolve its own holder. VibrationPointPayload repeats the same logic without
 * inheriting it.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.Presenters
{
    public class MultiNodePayload : IMultiNodePayload
    {
        private MultiNode multiNode { get; set; }
        public MultiNode MultiNode => multiNode;

        public void Populate(MultiNode multiNode)
        {
            this.multiNode = multiNode;
        }

        public void Clear()
        {
            multiNode = null;
        }
    }

    public class NumericPointPayload : MultiNodePayload, INumericPointPayload
    {
    }

    public class PointMultipleChoisePayload : MultiNodePayload, IPointMultipleChoisePayload 
    {
    }

    public class PointSingleChoicePayload : MultiNodePayload, IPointSingleChoicePayload 
    {
    }

    public class LubricationPointPayload : MultiNodePayload, ILubricationPointPayload
    {
    }

    public class VibrationPointPayload : IVibrationPointPayload
    {
        private MultiNode multiNode { get; set; }
        public MultiNode MultiNode => multiNode;

        public void Populate(MultiNode multiNode)
        {
            this.multiNode = multiNode;
        }

        public void Clear()
        {
            multiNode = null;
        }
    }
}
