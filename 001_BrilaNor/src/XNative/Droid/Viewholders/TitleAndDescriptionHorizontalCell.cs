/*
 * Horizontal title-and-description row that reports only whole-row taps, passing the layout
 * position to OnRowClicked. The left image is private, so only the Configuration flags control it.
 * The right image is public, so callers can set its content.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class TitleAndDescriptionHorizontalCell : RecyclerView.ViewHolder, View.IOnClickListener
    {
        public readonly TextView TitleLabel;
        public readonly TextView DescriptionLabel;
        readonly ImageView LeftImageView;
        public readonly ImageView RightImageView;

        public Action<int> OnRowClicked;

        public TitleAndDescriptionCellConfiguration Configuration
        {
            set
            {
                // Each flag toggles one view, and leaving a flag out hides that view. The title
                // has no flag.
                DescriptionLabel.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.Description).ToVisibility();
                LeftImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.LeftImage).ToVisibility();
                RightImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.RightImage).ToVisibility();
            }
        }

        public static TitleAndDescriptionHorizontalCell Create(ViewGroup parent)
        {
            return new TitleAndDescriptionHorizontalCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.title_and_description_horizontal_cell, parent, false));
        }

        private TitleAndDescriptionHorizontalCell(View parent) : base(parent)
        {
            TitleLabel = ItemView.FindViewById<TextView>(Resource.Id.titleAndDescriptionTitle);
            DescriptionLabel = ItemView.FindViewById<TextView>(Resource.Id.titleAndDescriptionSubtext);
            LeftImageView = ItemView.FindViewById<ImageView>(Resource.Id.titleAndDescriptionLeftImageView);
            RightImageView = ItemView.FindViewById<ImageView>(Resource.Id.titleAndDescriptionRightImageView);

            // Unlike the vertical cells, the images get no click handlers here, so only this
            // row-level listener reports taps.
            ItemView.SetOnClickListener(this);
        }

        public void OnClick(View view)
        {
            // A null OnRowClicked turns the tap into a no-op.
            OnRowClicked?.Invoke(LayoutPosition);
        }
    }
}
