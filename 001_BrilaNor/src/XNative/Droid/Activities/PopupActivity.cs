/*
 * AppCompat activity base that carries a public PopupWindow field.
 */
using AndroidX.AppCompat.App;
using Android.Widget;

namespace BrilaNor.XNative.Droid.Activities
{
    public class PopupActivity : AppCompatActivity
    {
        public PopupWindow PopupWindow;
    }
}
