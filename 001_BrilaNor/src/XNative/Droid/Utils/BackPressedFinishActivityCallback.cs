/*
 * Back-press callback that finishes the activity when shouldFinish returns true or is null. A
 * false result still consumes the press, so nothing happens.
 */
using Android.App;
using AndroidX.Activity;

namespace BrilaNor.XNative.Droid.Utils
{
    public class BackPressedFinishActivityCallback : OnBackPressedCallback
    {
        Activity activity;
        Func<bool> shouldFinish;

        public BackPressedFinishActivityCallback(Activity activity, Func<bool> shouldFinish) : base(true)
        {
            this.activity = activity;
            this.shouldFinish = shouldFinish;
        }

        public override void HandleOnBackPressed()
        {
            if (shouldFinish?.Invoke() ?? true)
            {
                activity.Finish();
            }
        }
    }
}
