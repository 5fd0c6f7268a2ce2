/*
 * Extension helpers for live-reading views that map threshold levels or resource names to alarm
 * icons, and booleans to view visibility.
 */
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters.LiveReading;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class LiveReadingUtils
    {
        public static void ImageFromResource(this ImageView image, string resourceName)
        {
            // Only these two names are mapped; any other name leaves the current image unchanged.
            switch (resourceName)
            {
                case "ic_alarm_alert_yellow":
                    image.SetImageResource(Resource.Drawable.ic_alarm_alert_yellow);
                    break;
                case "ic_alarm_danger_red":
                    image.SetImageResource(Resource.Drawable.ic_alarm_danger_red);
                    break;
            }
        }

        public static void ImageFromLevel(this ImageView image, ThresholdLevels level)
        {
            // None hides the icon; every other level shows it before its image is chosen.
            image.Visibility = level != ThresholdLevels.None ? ViewStates.Visible : ViewStates.Gone;

            // None has no case here, so the hidden icon keeps whatever image it last had.
            switch (level)
            {
                case ThresholdLevels.Good:
                    image.SetImageResource(Resource.Drawable.ic_alarm_none);
                    break;
                case ThresholdLevels.Alert:
                    image.SetImageResource(Resource.Drawable.ic_alarm_alert_yellow);
                    break;
                case ThresholdLevels.Danger:
                    image.SetImageResource(Resource.Drawable.ic_alarm_danger_red);
                    break;
            }
        }

        /// <summary>
        /// Gone frees the view's layout space while Invisible keeps it; useGone picks which of the
        /// two false maps to.
        /// </summary>
        public static ViewStates BoolToVisibility(this bool value, bool useGone=true)
        {
           
            if (useGone)
            {
                return value ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                return value ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        /// <summary>
        /// This is the inverse mapping: false shows the view, and true collapses it with Gone.
        /// </summary>
        public static ViewStates InvBoolToVisibility(this bool value)
        {
            return !value ? ViewStates.Visible : ViewStates.Gone;
        }

    }
}
