/*
 * RecyclerView adapter over a flat list of IAssetListItem in which each item's Type selects one of
 * three row kinds: asset header, point card or compliance row. GetItemViewType turns the item's
 * enum into an int, OnCreateViewHolder casts it back to inflate the layout and wire click
 * callbacks, and OnBindViewHolder fills the row from the item. Row clicks pass the holder's layout
 * position back here. The adapter resolves that position to an item and raises OnAssetClick with
 * the asset id, or OnPointClick with the asset id and first point id. The list is protected so
 * subclasses can fill it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class AssetAndPointsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Starts empty, so ItemCount is 0 until a subclass assigns or edits the list.
        /// </summary>
        protected List<IAssetListItem> items = new List<IAssetListItem>();

        public event Action<string> OnAssetClick;

        public event Action<string, string> OnPointClick;

        public override int ItemCount => this.items.Count;

        public override int GetItemViewType(int position)
        {
            // The enum value becomes the view type, so every AssetListItemType needs a matching
            // case in OnCreateViewHolder.
            return (int)this.Item(position).Type;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            //Header
            if (holder is AssetHeaderViewHolder assetHeaderViewHolder)
            {
                // Each branch also checks the item's type, so a holder paired with a different
                // item kind is left unbound.
                if (this.Item(position) is AssetPointGroup item)
                {
                    assetHeaderViewHolder.AssetName.TextAndContentDescription(item.AssetName);
                    assetHeaderViewHolder.AssetDescription.Text = item.AssetDescription;
                    // Used as an automation id: an asset named "Pump1" gives
                    // "AssetAndPoints.row_Pump1".
                    assetHeaderViewHolder.ItemView.ContentDescription = "AssetAndPoints.row_" + item.AssetName;
                    // The description line is removed from layout when it is null or "", so the
                    // header row shrinks to just the name.
                    assetHeaderViewHolder.AssetDescription.Visibility =
                        item.AssetDescription == null || item.AssetDescription.Equals("")
                        ? ViewStates.Gone : ViewStates.Visible;
                }
            }

            //Point
            if (holder is PointCardViewHolder pointCardViewHolder)
            {
                if (this.Item(position) is PointCardViewModel item)
                {
                    this.UpdatePointCardViewHolder(pointCardViewHolder, item);
                }
            }

            if (holder is AssetWithComplianceViewHolder assetViewHolder)
            {
                if (this.Item(position) is AssetWithComplianceViewModel item)
                {
                    // The translated reason is prefixed with a bullet, for example "• " followed
                    // by the reason text.
                    assetViewHolder.ReasonText.Text = $"• {item.Reason.Translate()}";
                }
            }
        }

        /// <summary>
        /// Unsupported points get grey text. Their IsSupported flag is stored on the holder, so it
        /// travels with the next click.
        /// </summary>
        public void UpdatePointCardViewHolder(PointCardViewHolder pcvh, PointCardViewModel pcVm)
        {
            pcvh.PointName.Text = pcVm.Name;
            pcvh.PointName.ContentDescription = pcVm.Name;
            pcvh.IsSupported = !pcVm.Unsupported;
            pcvh.ItemView.Clickable = true;

            if (pcVm.Unsupported)
            {
                pcvh.PointName.SetTextColor(Android.Graphics.Color.LightGray);
            }
            else
            {
                pcvh.PointName.SetTextColor(Android.Graphics.Color.Black);
            }

            // Invisible rather than Gone keeps the icon's space, so names stay aligned whether or
            // not a point is collected. The tick also shows for unsupported points.
            pcvh.CheckedIcon.Visibility = (pcVm.IsCollected || pcVm.Unsupported)
                                            ? ViewStates.Visible
                                            : ViewStates.Invisible;

            pcvh.LeftBlock.SetBackgroundColor(AlarmIconUtils.ColorByAlarmStatus(pcVm.AlarmStatus));
            // With NO_DATA the colour block is hidden but still coloured, and the alarm icon is
            // still set from the same status.
            pcvh.LeftBlock.Visibility = pcVm.AlarmStatus == Core.Models.Enums.AlarmStatus.NO_DATA ? ViewStates.Invisible : ViewStates.Visible;
            pcvh.AlarmIcon.SetImageDrawable(AlarmIconUtils.AlarmIconByStatus(pcvh.ItemView.Context, pcVm.AlarmStatus));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The cast reverses GetItemViewType. Only header and point rows get click callbacks.
            switch ((AssetListItemType)viewType)
            {
                case AssetListItemType.AssetHeader:
                    return new AssetHeaderViewHolder(
                        LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.assetheader_row, parent, false),
                        this.OnAssetClicked);
                case AssetListItemType.PointCell:
                    return new PointCardViewHolder(
                        LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.pointcard_row, parent, false),
                        this.OnPointClicked);
                case AssetListItemType.ComplianceCell:
                    return new AssetWithComplianceViewHolder(
                        LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.assetview_row, parent, false));
                default:
                    // Reached only when an item reports a Type outside the three handled cases.
                    throw new Exception("Invalid View Type in asset and points list adapter");
            }
        }

        /// <summary>
        /// The position comes from the holder's LayoutPosition. If that item is not an
        /// AssetPointGroup, no event is raised.
        /// </summary>
        private void OnAssetClicked(int position)
        {
            if (this.Item(position) is AssetPointGroup group)
            {
                this.OnAssetClick?.Invoke(group.AssetId);
            }
        }

        private void OnPointClicked(int position, bool isSupported)
        {
            if (this.Item(position) is PointCardViewModel pointCardViewModel)
            {
                // Only the first point id is sent. FirstOrDefault yields null when PointIds is
                // empty.
                OnPointClick?.Invoke(pointCardViewModel.AssetId, pointCardViewModel.PointIds.FirstOrDefault());
            }
        }

        /// <summary>
        /// ElementAtOrDefault returns null for an out-of-range index such as -1
        /// (RecyclerView.NoPosition), so callers get null instead of an exception.
        /// </summary>
        private IAssetListItem Item(int index) => this.items?.ElementAtOrDefault(index);
    }
}
