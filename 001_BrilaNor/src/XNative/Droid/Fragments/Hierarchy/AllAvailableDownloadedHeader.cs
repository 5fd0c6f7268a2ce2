/*
 * Builds the list header row for the hierarchy plant list from row_hierarchy_header and sets its
 * label to the translated "Available" text once, in the constructor. The adapter does no binding
 * for it, so every instance shows the same text.
 */
using Android.Content.Res;
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    class AllAvailableDownloadedHeader
        : RecyclerView.ViewHolder
    {
        private readonly TextView headerLabel;

        public AllAvailableDownloadedHeader(Android.Views.ViewGroup parent) : base(Android.Views.LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_hierarchy_header, parent, false))
        {
            headerLabel = ItemView.FindViewById<TextView>(Resource.Id.headerLabel);
            headerLabel.Text = TK.Assets.Available.Translate();
        }
    }
}
