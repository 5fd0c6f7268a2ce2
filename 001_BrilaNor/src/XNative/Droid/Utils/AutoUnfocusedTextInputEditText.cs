/*
 * Text input that handles a back key press while it is focused. It drops its focus and hides the
 * soft keyboard instead of letting the back press continue.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Google.Android.Material.TextField;

namespace BrilaNor.XNative.Droid.Utils
{
    //all this is required for the pull text view to not remain in focused state after back press
    public class AutoUnfocusedTextInputEditText : TextInputEditText
    {
        public AutoUnfocusedTextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AutoUnfocusedTextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>
        /// Runs before the input method sees the key, so the keyboard does not take the back press
        /// first. Returning true consumes the press, so it never reaches the activity.
        /// </summary>
        public override bool DispatchKeyEventPreIme(KeyEvent e)
        {
            if (HasFocus && e.KeyCode == Keycode.Back)
            {
                ClearFocus();
                if (WindowToken != null)
                {
                    var inputMethodManager = Context?.GetSystemService(Context.InputMethodService) as InputMethodManager;

                    inputMethodManager?.HideSoftInputFromWindow(WindowToken, 0);
                }

                return true;
            }

            return base.DispatchKeyEventPreIme(e);
        }
    }
}
