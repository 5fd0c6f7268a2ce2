/*
 * Holds one plant row in the plant selection list. The row registers itself as the single click
 * listener for the action button, the info button and the row as a whole. OnClick decides which
 * view was hit and calls one of three callbacks with the Plant that the adapter bound most
 * recently. The row and button callbacks come from the constructor, while the info callback is a
 * property set after construction.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    class PlantRow
        : RecyclerView.ViewHolder, View.IOnClickListener
    {
        public readonly ImageView ImageView;
        public readonly TextView TitleLabel;
        public readonly TextView DetailLabel;
        public readonly Button Button;
        public readonly ImageButton InfoButton;

        /// <summary>
        /// Set again on every bind because holders are recycled, so a click reports whichever plant
        /// is shown at that moment.
        /// </summary>
        public PlantViewModel Plant { get; set; }
        Action<PlantViewModel> onPlantClicked { get; set; }
        Action<PlantViewModel> onPlantButtonClicked { get; set; }
        public Action<PlantViewModel> OnPlantInfoButtonClicked { get; set; }

        public PlantRow(ViewGroup parent, Action<PlantViewModel> onPlantClicked, Action<PlantViewModel> onPlantButtonClicked)
            : base(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_plant_selection, parent, false))
        {
            ImageView = ItemView.FindViewById<ImageView>(Resource.Id.ImageView);
            TitleLabel = ItemView.FindViewById<TextView>(Resource.Id.TitleLabel);
            DetailLabel = ItemView.FindViewById<TextView>(Resource.Id.DetailLabel);
            InfoButton = ItemView.FindViewById<ImageButton>(Resource.Id.InfoButton);
            Button = ItemView.FindViewById<Button>(Resource.Id.ActionButton);
            
            Button.SetTextColor(Foundation.Colors.CALNORABlue.ToNativeColor());
            
            this.onPlantClicked = onPlantClicked;
            this.onPlantButtonClicked = onPlantButtonClicked;

            Button.SetOnClickListener(this);
            InfoButton.SetOnClickListener(this);
            ItemView.SetOnClickListener(this);
        }
        public void OnClick(View v)
        {
            // Compares by reference: the action button and the info button are checked first, and
            // any other view, meaning the row itself, falls through to onPlantClicked.
            if (v == Button)
            {
                // A null callback makes the click do nothing.
                onPlantButtonClicked?.Invoke(Plant);
                return;
            }

            if (v == InfoButton)
            {
                OnPlantInfoButtonClicked?.Invoke(Plant);
                return;
            }

            onPlantClicked?.Invoke(Plant);
        }
    }
}
