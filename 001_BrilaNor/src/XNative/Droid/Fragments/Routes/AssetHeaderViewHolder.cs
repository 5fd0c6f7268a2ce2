/*
 * Holds the header row's name and description labels, and turns each row tap into a call carrying
 * the holder's current layout position, which the adapter maps back to an item.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class AssetHeaderViewHolder : RecyclerView.ViewHolder
    {
        public readonly TextView AssetName;
        public readonly TextView AssetDescription;

        public AssetHeaderViewHolder(View view, Action<int> assetHeaderClick) : base(view)
        {
            this.AssetName = view.FindViewById<TextView>(Resource.Id.asset_name);
            this.AssetDescription = view.FindViewById<TextView>(Resource.Id.asset_description);

            // LayoutPosition is read at tap time, not at binding, so it reflects rows moved since.
            view.Click += (s, e) => assetHeaderClick(this.LayoutPosition);
        }
    }
}
