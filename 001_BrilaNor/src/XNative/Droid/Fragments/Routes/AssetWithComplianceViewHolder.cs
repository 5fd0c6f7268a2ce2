/*
 * Holds the compliance row's reason label, found once so each bind only sets its text. This row
 * has no click handling.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class AssetWithComplianceViewHolder : RecyclerView.ViewHolder
    {
        public readonly TextView ReasonText;

        public AssetWithComplianceViewHolder(View view) : base(view)
        {
            this.ReasonText = view.FindViewById<TextView>(Resource.Id.ccr_button_reason);
        }
    }
}
