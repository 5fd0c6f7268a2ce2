using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class ScreenExtensions
    {
        /// <summary>
        /// Get the height of the screen.
        /// </summary>
        /// <param name="activity">Current activity presented on the screen.</param>
        /// <returns>Height in pixels.</returns>
        public static int ScreenHeight(this Activity activity)
        {
            // Android 11 (Api 30) and above.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                // Bounds covers the whole window, including areas such as system bars.
                return activity.WindowManager.CurrentWindowMetrics.Bounds.Height();
            }
            // Below Android 11 (Api 30).
            DisplayMetrics displayMetrics = new DisplayMetrics();
            // Used below API 30, where CurrentWindowMetrics does not exist.
            activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            return displayMetrics.HeightPixels;
        }

        /// <summary>
        /// Get the width of the screen.
        /// </summary>
        /// <param name="activity">Current activity presented on the screen.</param>
        /// <returns>Width in pixels.</returns>
        public static int ScreenWidth(this Activity activity)
        {
            // Android 11 (Api 30) and above.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                return activity.WindowManager.CurrentWindowMetrics.Bounds.Width();
            }
            // Below Android 11 (Api 30).
            DisplayMetrics displayMetrics = new DisplayMetrics();
            // Used below API 30, where CurrentWindowMetrics does not exist.
            activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            return displayMetrics.WidthPixels;
        }
    }
}
