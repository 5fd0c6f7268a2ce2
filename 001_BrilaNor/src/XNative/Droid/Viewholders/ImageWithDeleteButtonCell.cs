/*
 * Recycler cell that inflates the same asset card layout as the measurement-location cell and
 * forwards taps on its delete image to OnDeleteClicked.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class ImageWithDeleteButtonCell : RecyclerView.ViewHolder, View.IOnClickListener
    {
        public readonly ImageView ImageView;
        public readonly ImageView DeleteImageView;

        public Action OnDeleteClicked { get; set; }

        public static ImageWithDeleteButtonCell Create(ViewGroup parent)
        {
            return new ImageWithDeleteButtonCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.assets_card_cell, parent, false));
        }

        private ImageWithDeleteButtonCell(View itemView) : base(itemView)
        {
            ImageView = itemView.FindViewById<ImageView>(Resource.Id.assetImageView);

            DeleteImageView = itemView.FindViewById<ImageView>(Resource.Id.deleteImageView);

            // The image and the delete icon start hidden until a caller shows them; the delete
            // listener is attached regardless.
            ImageView.Visibility = DeleteImageView.Visibility = ViewStates.Gone;
            DeleteImageView.SetOnClickListener(this);
        }

        /// <summary>
        /// Only the delete image uses this listener, so it fires only for delete taps. A null
        /// handler ignores them.
        /// </summary>
        public void OnClick(View view)
        {
            OnDeleteClicked?.Invoke();
        }
    }
}
