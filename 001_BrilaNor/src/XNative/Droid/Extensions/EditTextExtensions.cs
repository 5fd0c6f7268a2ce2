/*
 * Sets an edit field's hint and reuses it as the content description. The Plus variant appends an
 * extra suffix to the description only.
 */
using Android.Widget;

namespace BrilaNor.XNative.Droid.Extensions;

public static class EditTextExtensions
{
    public static void HintAndContentDescription(this EditText et, string text)
    {
        et.Hint = text;
        et.ContentDescription = text;
    }
    
    public static void HintAndContentDescriptionPlus(this EditText et, string text, string extraContentDescription)
    {
        et.Hint = text;
        et.ContentDescription = text + extraContentDescription;
    }
}
