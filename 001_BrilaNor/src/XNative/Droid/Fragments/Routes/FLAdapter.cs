/*
 * Feeds the functional-location list. An optional first row invites scanning an asset QR code, and
 * each remaining row shows one FunctionalLocationViewModel with breadcrumbs, name, description and
 * a progress ring. Because the scan row takes adapter position 0, positions shift by one in both
 * directions: binding subtracts one to find the model, and row taps subtract one before reporting
 * through OnSelectAtIndex. Scan-row taps go out through ScanAssetQRCodeTapped instead. New data
 * arrives through DataSetChanged, which skips the redraw when the list is unchanged.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.XNative.Droid.Fragments.Routes;

public class FLAdapter : RecyclerView.Adapter, IUpdateRecyclerViewAdapter<FunctionalLocationViewModel>
{
    private List<FunctionalLocationViewModel> items;

    public Action<int> OnSelectAtIndex { get; set; }

    public Action ScanAssetQRCodeTapped { get; set; }

    /// <summary>
    /// Initialized to true and not changed within this class, so the scan row is counted, bound and
    /// offset for.
    /// </summary>
    private bool ShowScanAssetQRCode { get; set; } = true;

    public FLAdapter()
    {
        items = new List<FunctionalLocationViewModel>();
    }

    /// <summary>
    /// Example: with the scan row and 3 items the count is 4. If items were null, the lifted sum
    /// would be null and the count would fall back to 0, which would hide the scan row too.
    /// </summary>
    public override int ItemCount => ((ShowScanAssetQRCode ? 1 : 0) + items?.Count) ?? 0;

    private FunctionalLocationViewModel ItemAtIndex(int index) => items.ElementAtOrDefault(index);

    public override int GetItemViewType(int position)
    {
        if (position == 0 && ShowScanAssetQRCode)
        {
            return (int)FLViewType.QRCode;
        }
        else
        {
            return (int)FLViewType.FL;
        }
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (ShowScanAssetQRCode && position == 0)
        {
            if (holder is QRViewHolder qrViewHolder)
            {
                qrViewHolder.ScanQrLabel.Text = TK.FunctionalLocations.ScanAssetQRCode.Translate();
                qrViewHolder.ScanQrLabel.SetTextColor(Foundation.Colors.Primary600CALNORABlue.ToNativeColor());
            }
        }
        else
        {
            if (ShowScanAssetQRCode)
            {
                // Shift past the scan row: adapter position 2 binds items[1].
                position--;
            }

            // ElementAtOrDefault yields null for an out-of-range index, in which case the row's
            // views are left untouched.
            var vm = ItemAtIndex(position);
            if (vm != null)
            {
                if (holder is FLViewHolder flViewHolder)
                {
                    flViewHolder.Breadcrumbs.Text = vm.Breadcrumbs;
                    flViewHolder.Header.Text = vm.Name;
                    // The row's content description is built from the location name, e.g.
                    // "FLSelectionList.row_" followed by the name.
                    flViewHolder.Header.ContentDescription = "FLSelectionList.row_" + vm.Name;
                    flViewHolder.Text.Text = vm.Description;
                    flViewHolder.Text.Visibility = vm.Description.IsNullOrEmpty() ? ViewStates.Gone : ViewStates.Visible;
                    // Progress is a fraction scaled to percent and truncated by the cast, so 0.456
                    // becomes 45; the change is animated.
                    flViewHolder.ProgressBar.SetProgress((int)(vm.Progress * 100), true);
                }
            }
        }
    }

    private enum FLViewType {QRCode = 0, FL = 1}

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        if (viewType == (int)FLViewType.QRCode)
        {
            var qrView = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.ScanAssetQRCode, parent, false);
            return new QRViewHolder(qrView, () => ScanAssetQRCodeTapped?.Invoke());
        } else
        {
            var flView = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.FLRow, parent, false);
            return new FLViewHolder(flView, OnFLClicked);
        }
    }

    private void OnFLClicked(int index)
    {
        // Maps a tapped adapter position back to a model index, the inverse of the shift in
        // OnBindViewHolder: a tap on position 3 reports 2.
        OnSelectAtIndex?.Invoke(ShowScanAssetQRCode ? index - 1 : index);
    }    

    public void DataSetChanged(List<FunctionalLocationViewModel> vms)
    {
        // SequenceEqual compares element by element using the view model's equality, so equal
        // models in the same order cause no rebind. Otherwise the given list reference itself is
        // kept, not a copy, and every row is redrawn.
        var hasSameItems = items.SequenceEqual(vms);
        if (hasSameItems)
        {
            return;
        }
        
        items = vms;
        NotifyDataSetChanged();
    }

    private class FLViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
    {
        public readonly TextView Breadcrumbs;
        public readonly TextView Header;

        public readonly TextView Text;
        public readonly ProgressBar ProgressBar;

        private readonly Action<int> onClick;

        public FLViewHolder(View view, Action<int> onClick) : base(view)
        {
            Breadcrumbs = view.FindViewById<TextView>(Resource.Id.breadcrumbs);
            Header = view.FindViewById<TextView>(Resource.Id.header);
            Text = view.FindViewById<TextView>(Resource.Id.text);
            ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.circleProgress);

            this.onClick = onClick;
            view.SetOnClickListener(this);
        }

        public void OnClick(View v)
        {
            // BindingAdapterPosition is the holder's current position in this adapter, so the
            // reported index follows rows that have moved since binding.
            onClick.Invoke(BindingAdapterPosition);
        }
    }

    private class QRViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
    {
        private readonly Action click;

        public QRViewHolder(View itemView, Action click) : base(itemView)
        {
            this.click = click;
            itemView.Clickable = true;
            itemView.SetOnClickListener(this);
        }

        /// <summary>
        /// Looked up from the item view on every access rather than cached in the constructor.
        /// </summary>
        public TextView ScanQrLabel => ItemView.FindViewById<TextView>(Resource.Id.scan_qr_label);

        public void OnClick(View v)
        {
            click?.Invoke();
        }
    }
}
