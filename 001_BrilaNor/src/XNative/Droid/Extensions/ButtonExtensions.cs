/*
 * Sets a button's label and uses the same string as its content description.
 */
using Android.Widget;

namespace BrilaNor.XNative.Droid.Extensions;

public static class ButtonExtensions
{
    public static void TextAndContentDescription(this Button button, string text)
    {
        button.Text = text;
        button.ContentDescription = text;
    }
}
