/*
 * Lets a screen move on to the next point.
 */
namespace BrilaNor.Core.Presenters;

public interface ICGGNavigation
{
    void NavigateToNextPoint();
}
