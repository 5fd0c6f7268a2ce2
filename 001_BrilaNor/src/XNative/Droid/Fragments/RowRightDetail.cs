/*
 * Wraps a two-label row. FindInView finds the row by resource id, and Set writes the text and the
 * detail. Both label properties look up their TextView on every access instead of caching it.
 */
using Android.Widget;
using Android.Views;

namespace BrilaNor.XNative.Droid.Fragments
{
    public class RowRightDetail
    {
        private readonly View view;
        private TextView TextLabel => this.view.FindViewById<TextView>(Resource.Id.rowrightdetail_text);
        private TextView DetailLabel => this.view.FindViewById<TextView>(Resource.Id.rowrightdetail_detail);

        public static RowRightDetail FindInView(View view, int resourceId)
        {
            return new RowRightDetail(view.FindViewById(resourceId));
        }

        public void Set(string text, string detail)
        {
            this.TextLabel.Text = text;
            this.DetailLabel.Text = detail;
        }

        private RowRightDetail(View view)
        {
            this.view = view;
        }
    }
}
