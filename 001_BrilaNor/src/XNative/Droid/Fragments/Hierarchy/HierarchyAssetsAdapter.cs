/*
 * Binds a flat list of hierarchy assets to rounded title-and-description cells and reports the
 * asset id of a tapped row through OnAssetClicked. DataSetChanged replaces the whole list and
 * redraws every row.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.XNative.Droid.Viewholders;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    public class HierarchyAssetsAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        /// <summary>
        /// Null before the first DataSetChanged call, so the list starts empty.
        /// </summary>
        public override int ItemCount => items?.Count ?? 0;
        public Action<string> OnAssetClicked { get; set; }

        private List<HierarchyAssetViewModel> items;

        public void DataSetChanged(List<HierarchyAssetViewModel> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vm = items[position];

            if (holder is RoundedTitleAndDescriptionVerticalCell itemViewHolder)
            {
                itemViewHolder.TitleLabel.Text = vm.Name;
                itemViewHolder.DescriptionLabel.Text = vm.Description;
                // The handler treats its argument as an index and reads items at tap time, so it
                // returns the id from the list that is current when the tap happens.
                itemViewHolder.OnRowClicked = c => OnAssetClicked?.Invoke(items[c].AssetId);
                itemViewHolder.TitleLabel.ContentDescription = "HierarchyAssets.row_asset_" + itemViewHolder.TitleLabel.Text;
                // Every row gets the arrow flag, combined with SubTextExists only when the
                // description is non-empty.
                itemViewHolder.Configuration =
                    TitleAndDescriptionCellConfiguration.HasArrowButton |
                    (string.IsNullOrEmpty(vm.Description)
                        ? TitleAndDescriptionCellConfiguration.Default
                        : TitleAndDescriptionCellConfiguration.SubTextExists);
                itemViewHolder.RightImageView.SetImageResource(Resource.Drawable.ic_chevron_right);
                itemViewHolder.ItemView.ContentDescription = "HierarchyAssets.row_asset";

            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return RoundedTitleAndDescriptionVerticalCell.Create(parent);
        }
    }
}
