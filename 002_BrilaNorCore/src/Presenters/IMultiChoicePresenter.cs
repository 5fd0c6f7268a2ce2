/*
 * Adds deselection to the choice presenter, so several choices can be selected at once.
 */
namespace BrilaNor.Core.Presenters;

public interface IMultiChoicePresenter : IChoicePresenter
{
    void OnChoiceDeselected(int index);
}
