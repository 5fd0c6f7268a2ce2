/*
 * A choice view that also shows one instruction.
 */
namespace BrilaNor.Core.Presenters;

public interface ISingleChoiceView : IChoiceView, INodeView
{
    void SetInstruction(Instruction instruction);
}
