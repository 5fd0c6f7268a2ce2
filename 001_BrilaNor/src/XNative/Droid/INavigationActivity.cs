/*
 * Activities that expose their AndroidNavigationService.
 */
using BrilaNor.XNative.Droid.Services;

namespace BrilaNor.XNative.Droid
{
    public interface INavigationActivity
    {
        AndroidNavigationService NavigationService { get; }
    }
}
