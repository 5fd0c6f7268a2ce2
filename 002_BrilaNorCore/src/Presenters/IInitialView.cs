/*
 * The startup screen, which goes either to login or to the tab view.
 */
namespace BrilaNor.Core.Presenters;
public interface IInitialView
{
    void NavigateToLoginView();
    void NavigateToTabView();
}
