/*
 * Back-press callback, enabled from construction, that runs a supplied action. A null action turns
 * back into a no-op while the callback stays enabled.
 */
using AndroidX.Activity;

namespace BrilaNor.XNative.Droid.Utils
{
    public class BackPressedCallback : OnBackPressedCallback
    {
        private Action action;

        public BackPressedCallback(Action action) : base(true)
        {
            this.action = action;
        }

        public override void HandleOnBackPressed()
        {
            action?.Invoke();
        }
    }
}
