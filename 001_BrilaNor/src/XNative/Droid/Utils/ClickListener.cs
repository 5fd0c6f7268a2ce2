/*
 * Adapts a .NET action to Android's Java click listener interface. The action is called directly,
 * so it must be non-null before any click.
 */
using Android.Views;
using Java.Lang;

namespace BrilaNor.XNative.Droid.Utils
{
    public class ClickListener : Java.Lang.Object, View.IOnClickListener
    {
        readonly System.Action action;

        public ClickListener(System.Action action)
        {
            this.action = action;
        }

        public void OnClick(View v)
        {
           action.Invoke();
        }
    }
}
