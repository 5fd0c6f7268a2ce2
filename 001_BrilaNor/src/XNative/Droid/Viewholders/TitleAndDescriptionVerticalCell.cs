/*
 * Vertical title-and-description row, like the rounded variant but with both images public and a
 * SetStyle switch. Row, left-image and right-image taps each go to their own callback with the
 * cell's layout position. Configuration flags decide which of the description and the two images
 * are visible.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class TitleAndDescriptionVerticalCell : RecyclerView.ViewHolder, View.IOnClickListener
    {
        public readonly TextView TitleLabel;
        public readonly TextView DescriptionLabel;
        public readonly ImageView LeftImageView;
        public readonly ImageView RightImageView;

        public Action<int> OnRowClicked;
        public Action<int> OnLeftImageClicked;
        public Action<int> OnRightImageClicked;

        public TitleAndDescriptionCellConfiguration Configuration
        {
            set
            {
                DescriptionLabel.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.Description).ToVisibility();
                LeftImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.LeftImage).ToVisibility();
                RightImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.RightImage).ToVisibility();
            }
        }

        /// <summary>
        /// Normal gives the title the main cell text style and the description the secondary one.
        /// Every other style swaps them, so the description reads as the main line. Both labels are
        /// set on every call, so a recycled cell rebound with another style switches fully.
        /// </summary>
        public void SetStyle(CellStyle style)
        {
            if (style == CellStyle.Normal)
            {
                TitleLabel.SetTextAppearance(Resource.Style.StatusCellText);
                DescriptionLabel.SetTextAppearance(Resource.Style.StatusCellDescriptionText);
            }
            else
            {
                TitleLabel.SetTextAppearance(Resource.Style.StatusCellDescriptionText);
                DescriptionLabel.SetTextAppearance(Resource.Style.StatusCellText);
            }
        }

        public static TitleAndDescriptionVerticalCell Create(ViewGroup parent)
        {
            return new TitleAndDescriptionVerticalCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.title_and_description_vertical_cell, parent, false));
        }

        private TitleAndDescriptionVerticalCell(View parent) : base(parent)
        {
            TitleLabel = ItemView.FindViewById<TextView>(Resource.Id.titleAndDescriptionTitle);
            DescriptionLabel = ItemView.FindViewById<TextView>(Resource.Id.titleAndDescriptionSubtext);
            LeftImageView = ItemView.FindViewById<ImageView>(Resource.Id.titleAndDescriptionLeftImageView);
            RightImageView = ItemView.FindViewById<ImageView>(Resource.Id.titleAndDescriptionRightImageView);

            // These handlers are attached once per holder and read the public callbacks at click
            // time, so the callbacks can be reassigned on each bind.
            LeftImageView.Click += LeftImageView_Click;
            RightImageView.Click += RightImageView_Click;

            ItemView.SetOnClickListener(this);
        }

        public void OnClick(View view)
        {
            OnRowClicked?.Invoke(LayoutPosition);
        }

        private void LeftImageView_Click(object sender, EventArgs e)
        {
            OnLeftImageClicked?.Invoke(LayoutPosition);
        }

        private void RightImageView_Click(object sender, EventArgs e)
        {
            // Reports LayoutPosition; a null callback ignores the tap.
            OnRightImageClicked?.Invoke(LayoutPosition);
        }
    }
}
