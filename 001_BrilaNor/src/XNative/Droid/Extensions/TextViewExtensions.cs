/*
 * Sets a text view's text and uses the same string as its content description.
 */
using Android.Widget;

namespace BrilaNor.XNative.Droid.Extensions;

public static class TextViewExtensions
{
    public static void TextAndContentDescription(this TextView tw, string text)
    {
        tw.Text = text;
        tw.ContentDescription = text;
    }
}
