/*
 * Fluent helpers that style a Snackbar and return it for chaining, plus factories that choose its
 * display duration. When AppFeatureFlags.StartedByAppium is set, the factories use a fixed 10000
 * ms instead of the requested or standard length.
 */
using Android.Graphics;
using Android.Views;
using Google.Android.Material.Snackbar;

namespace BrilaNor.XNative.Droid.CustomViewComponents
{
    public static class SnackbarExtensions
    {
        public static Snackbar WithColor(this Snackbar snackbar, Color backgroundColor)
        {
            snackbar.View.SetBackgroundColor(backgroundColor);
            return snackbar;
        }

        public static Snackbar WithColor(this Snackbar snackbar, Color backgroundColor, Color textColor)
        {
            snackbar.View.SetBackgroundColor(backgroundColor);
            // snackbar_text is the id of the Material Snackbar's message TextView.
            var text = snackbar.View.FindViewById<Android.Widget.TextView>(Resource.Id.snackbar_text);
            text.SetTextColor(textColor);
            return snackbar;
        }
        
        public static Snackbar WithNumberOfLines(this Snackbar snackbar, int lines)
        {
            var text = (Android.Widget.TextView)snackbar.View.FindViewById(Resource.Id.snackbar_text);
            // This caps how many lines the message can wrap to.
            text.SetMaxLines(lines);
            return snackbar;
        }
        
        public static Snackbar MakeWithDuration(this View view, string text, int duration)
        {
            // Snackbar.Make accepts either a LengthShort/LengthLong constant or a millisecond
            // count, so 10000 keeps the message visible for ten seconds.
            return Snackbar.Make(view, text, Core.Services.AppFeatureFlags.StartedByAppium
                ? 10000
                : duration);
        }

        public static Snackbar MakeWithLongDuration(this View view, string text)
        {
            return Snackbar.Make(view, text, Core.Services.AppFeatureFlags.StartedByAppium
                ? 10000
                : Snackbar.LengthLong);
        }
        
        /// <summary>
        /// This method has no "this" parameter, so unlike the others it is called as a plain static
        /// method.
        /// </summary>
        public static Snackbar MakeWithShortDuration(View view, string text)
        {
            return Snackbar.Make(view, text, Core.Services.AppFeatureFlags.StartedByAppium
                ? 10000
                : Snackbar.LengthShort);
        }
    }
}
