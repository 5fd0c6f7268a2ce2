/*
 * A choice view that also shows a list of instructions.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;

public interface IMultiChoiceView : IChoiceView, INodeView
{
    void SetInstructions(List<Instruction> instructions);
}
