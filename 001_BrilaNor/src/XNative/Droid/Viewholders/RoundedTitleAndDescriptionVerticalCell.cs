/*
 * Rounded vertical title-and-description row that reports taps on the row, its left image and its
 * right image through separate callbacks, each with the cell's layout position. The write-only
 * Configuration flags decide which optional parts are visible.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class RoundedTitleAndDescriptionVerticalCell : RecyclerView.ViewHolder, View.IOnClickListener
    {
        public readonly TextView TitleLabel;
        public readonly TextView DescriptionLabel;
        readonly ImageView LeftImageView;
        public readonly ImageView RightImageView;

        public Action<int> OnRowClicked;
        public Action<int> OnLeftImageClicked;
        public Action<int> OnRightImageClicked;

        public TitleAndDescriptionCellConfiguration Configuration
        {
            set
            {
                // Each flag is checked on its own. For example, Description | RightImage shows the
                // description and the right image and hides the left image; the title has no flag
                // and is left as it is.
                DescriptionLabel.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.Description).ToVisibility();
                LeftImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.LeftImage).ToVisibility();
                RightImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.RightImage).ToVisibility();
            }
        }

        public static RoundedTitleAndDescriptionVerticalCell Create(ViewGroup parent)
        {
            return new RoundedTitleAndDescriptionVerticalCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.title_and_description_vertical_cell_rounded, parent, false));
        }

        private RoundedTitleAndDescriptionVerticalCell(View parent) : base(parent)
        {
            TitleLabel = ItemView.FindViewById<TextView>(Resource.Id.titleAndDescriptionTitle);
            DescriptionLabel = ItemView.FindViewById<TextView>(Resource.Id.titleAndDescriptionSubtext);
            LeftImageView = ItemView.FindViewById<ImageView>(Resource.Id.titleAndDescriptionLeftImageView);
            RightImageView = ItemView.FindViewById<ImageView>(Resource.Id.titleAndDescriptionRightImageView);

            // Image taps go to their own handlers and are reported apart from row taps.
            LeftImageView.Click += LeftImageView_Click;
            RightImageView.Click += RightImageView_Click;

            ItemView.SetOnClickListener(this);
        }

        public void OnClick(View view)
        {
            // LayoutPosition is the position in the current layout, which can differ from the
            // adapter position while updates are pending.
            OnRowClicked?.Invoke(LayoutPosition);
        }

        private void LeftImageView_Click(object sender, EventArgs e)
        {
            OnLeftImageClicked?.Invoke(LayoutPosition);
        }

        private void RightImageView_Click(object sender, EventArgs e)
        {
            OnRightImageClicked?.Invoke(LayoutPosition);
        }
    }
}
