/*
 * Recycler cell holding a route name view and a detail view, each looked up once by id; the caller
 * fills both.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class RouteStatusCell : RecyclerView.ViewHolder
    {
        public TextView TextView { get; set; }
        public TextView DetailTextView { get; set; }

        public RouteStatusCell(View itemView) : base(itemView)
        {
            TextView = itemView.FindViewById<TextView>(Resource.Id.routeNameTextView);
            DetailTextView = itemView.FindViewById<TextView>(Resource.Id.descriptionTextView);
        }
    }
}
