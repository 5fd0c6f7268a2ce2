/*
 * Contracts for choice points: the presenter initializes asynchronously and reacts to a chosen
 * index, while the view shows choices, marks one selected and allows or blocks navigation.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;

public interface IChoicePresenter
{
    Task Init();

    void OnChoiceSelected(int index);
}

public interface IChoiceView : INodeView
{
    void SetChoices(List<Choice> choices);
    void SetChoiceSelected(int index);
    void AllowNavigation(bool allowNavigation);
}
