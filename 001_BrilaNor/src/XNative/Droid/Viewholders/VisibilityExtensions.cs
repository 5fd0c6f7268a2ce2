using Android.Views;

namespace BrilaNor.XNative.Droid.Viewholders
{
    /// <summary>
    /// A cell part that is off takes no space (Gone).
    /// </summary>
    public static class VisibilityExtensions
    {
        public static ViewStates ToVisibility(this bool visible)
        {
            return visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
