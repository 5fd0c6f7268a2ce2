/*
 * Gets told whether the back button should show.
 */
namespace BrilaNor.XNative.Droid.Services
{
    public interface INavigationServiceListener
    {
        void SetBackButtonVisibility(bool visible);
    }
}
