/*
 * Lists assets grouped under a parent name in a RecyclerView that has three row kinds.
 * SetAssetGroups flattens the groups into one Items list: a table header first, then each group's
 * section header followed by its asset rows. GetItemViewType maps each row to its Item.Type value,
 * OnCreateViewHolder builds the matching holder, and OnBindViewHolder fills it from the same Items
 * entry. Tapping an asset row passes that row's layout position to OnRowSelected, which hands the
 * asset at that position to the Listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using static BrilaNor.Core.Utils.TK;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    public class AssetsAdapter : RecyclerView.Adapter
    {
        public ISelectedAssetListener Listener { get; set; }
        /// <summary>
        /// These are the flattened rows, and each index equals the adapter position used in
        /// binding, view types and clicks.
        /// </summary>
        private List<Item> Items { get; set; }

        public void SetAssetGroups(List<AssetGroup> assetGroups)
        {
            // Example: group A with 2 assets and group B with 1 asset give 5 rows here. After the
            // header insert there are 6 rows: header, A, a1, a2, B, b1.
            Items = assetGroups.SelectMany(Item.ItemsFromAssetGroup).ToList();
            Items.Insert(0, Item.TableHeader());
        }

        public override int ItemCount => Items?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AssetViewHolder assetViewHolder)
            {
                var asset = Items[position].Asset;
                assetViewHolder.AssetNameLabel.Text = asset.Name;
                assetViewHolder.AssetDescriptionLabel.Text = asset.Label;
                // Gone rather than Invisible, so a null or empty label takes no space in the row.
                assetViewHolder.AssetDescriptionLabel.Visibility =
                    string.IsNullOrEmpty(asset.Label) ? ViewStates.Gone : ViewStates.Visible;
            }
            else if (holder is SectionHeaderViewHolder sectionHeaderViewHolder)
            {
                sectionHeaderViewHolder.Label.Text = Items[position].SectionHeaderTitle;
            }
            else if (holder is HeaderViewHolder headerViewHolder)
            {
                // Only asset rows have an Asset, so the header and section rows are skipped. In
                // the example above the count is 3.
                var count = Items.Count(item => item.Asset != null);
                headerViewHolder.HeaderLabel1.Text = FunctionalLocations.QRScanLinkedToMultipleAssets(count).Translate();
                headerViewHolder.HeaderLabel2.Text = FunctionalLocations.QRScanSelectAssetYouWantToMeasure.Translate();
            }
        }

        /// <summary>
        /// Only asset holders register a click, so the index points at an asset row. With no
        /// Listener set, a tap does nothing.
        /// </summary>
        void OnRowSelected(int index) => Listener?.OnSelected(Items[index].Asset);

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch ((Item.Type) viewType)
            {
                case Item.Type.Asset: return AssetViewHolder.Create(parent, OnRowSelected);
                case Item.Type.SectionHeader: return SectionHeaderViewHolder.Create(parent);
                case Item.Type.TableHeader: return HeaderViewHolder.Create(parent);
                // This cannot be reached through GetItemViewType, which returns only Item.Type
                // values.
                default: throw new Exception($"Can not create view holder for unknown item type: {(Item.Type) viewType}");
            }
        }

        /// <summary>
        /// The enum value serves as the view type (Asset 0, TableHeader 1, SectionHeader 2), and
        /// OnCreateViewHolder casts it back.
        /// </summary>
        public override int GetItemViewType(int position) => (int) Items[position].CellType;

        private class Item
        {
            public enum Type
            {
                Asset,
                TableHeader,
                SectionHeader
            }

            public INode Asset { get; set; }
            public string SectionHeaderTitle { get; set; }

            public Type CellType { get; }
            /// <summary>
            /// The constructor is private, so rows come only from the two factories, each of which
            /// sets CellType together with its matching field.
            /// </summary>
            private Item(Type type)
            {
                CellType = type;
            }

            public static IEnumerable<Item> ItemsFromAssetGroup(AssetGroup group)
            {
                // The items are yielded lazily and become materialised by ToList in
                // SetAssetGroups.
                yield return new Item(Type.SectionHeader) { SectionHeaderTitle = group.ParentFlocName };
                foreach (var asset in group.Assets)
                {
                    yield return new Item(Type.Asset) { Asset = asset };
                }
            }

            public static Item TableHeader() => new Item(Type.TableHeader);
        }

        class SectionHeaderViewHolder : RecyclerView.ViewHolder
        {
            public TextView Label { get; }
            public static SectionHeaderViewHolder Create(ViewGroup parent)
            {
                // Inflating with attachToRoot false lets the RecyclerView attach the view itself
                // while still applying the parent's layout params.
                View itemView = LayoutInflater.FromContext(parent.Context)
                                              .Inflate(Resource.Layout.assets_route_details_section_header, parent, false);
                return new SectionHeaderViewHolder(itemView);
            }
            
            public SectionHeaderViewHolder(View itemView) : base(itemView)
            {
                Label = itemView.FindViewById<TextView>(Resource.Id.RouteItemTableHeaderLabel);
            }
        }
        
        class HeaderViewHolder : RecyclerView.ViewHolder
        {
            public TextView HeaderLabel1 { get; }

            public TextView HeaderLabel2 { get; }

            public static HeaderViewHolder Create(ViewGroup parent)
            {
                View itemView = LayoutInflater.FromContext(parent.Context)
                                              .Inflate(Resource.Layout.assets_route_details_list_header, parent, false);
                return new HeaderViewHolder(itemView);
            }
            
            public HeaderViewHolder(View itemView) : base(itemView)
            {
                HeaderLabel1 = itemView.FindViewById<TextView>(Resource.Id.HeaderLabel1);
                HeaderLabel2 = itemView.FindViewById<TextView>(Resource.Id.HeaderLabel2);
            }
        }

        class AssetViewHolder : RecyclerView.ViewHolder
        {
            public TextView AssetNameLabel { get; }
            public TextView AssetDescriptionLabel { get; }

            public static AssetViewHolder Create(ViewGroup parent, Action<int> onRowSelected)
            {
                View itemView = LayoutInflater.FromContext(parent.Context)
                                              .Inflate(Resource.Layout.assets_route_details_asset_item, parent, false);
                return new AssetViewHolder(itemView, onRowSelected);
            }


            public AssetViewHolder(View itemView, Action<int> onSelected) : base(itemView)
            {
                AssetNameLabel = itemView.FindViewById<TextView>(Resource.Id.AssetNameLabel);
                AssetDescriptionLabel = itemView.FindViewById<TextView>(Resource.Id.RouteItemDetailLabel);
                // LayoutPosition is read at click time rather than captured, so a recycled holder
                // reports the row it currently shows.
                itemView.Click += (s, e) => onSelected(base.LayoutPosition);
            }
        }

        public interface ISelectedAssetListener
        {
            void OnSelected(INode asset);
        }
    }
}
