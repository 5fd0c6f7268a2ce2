/*
 * Maps an AlarmStatus to the icon and accent color used by status views. GOOD, DANGER and ALERT
 * each have an entry; every other status falls through to an empty result.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Droid.Utils;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class AlarmIconUtils
    {
        /// <summary>
        /// Loads the drawable through ContextCompat for the given context. Returns null for any
        /// status without an icon, and HierarchySummaryViewHolder reads that null as "hide the
        /// alarm area".
        /// </summary>
        public static Drawable AlarmIconByStatus(Context context, AlarmStatus alarmStatus)
        {
            switch (alarmStatus)
            {
                case AlarmStatus.GOOD:
                    return ContextCompat.GetDrawable(context, Resource.Mipmap.alarm_icon_check);
                case AlarmStatus.DANGER:
                    return ContextCompat.GetDrawable(context, Resource.Mipmap.alarm_icon_danger);
                case AlarmStatus.ALERT:
                    return ContextCompat.GetDrawable(context, Resource.Mipmap.alarm_icon_warning);
                default:
                    return null;
            }
        }

        public static Color ColorByAlarmStatus(AlarmStatus alarmStatus)
        {
            switch (alarmStatus)
            {
                case AlarmStatus.GOOD:
                    return Foundation.Colors.Good600.ToNativeColor();
                case AlarmStatus.DANGER:
                    return Foundation.Colors.Danger600.ToNativeColor();
                case AlarmStatus.ALERT:
                    return Foundation.Colors.Alert400.ToNativeColor();
                // Color is a struct, so an unknown status gets Transparent instead of null.
                default:
                    return Color.Transparent;
            }
        }
    }
}
