/*
 * Recycler cell that shows an asset image and overlays one tappable measurement-location button
 * for each coordinate. The buttons are added once, after the first global layout, because
 * placement needs the container's measured size. Before that layout pass the owner must set
 * Coordinates, put a bitmap drawable in ImageView and assign OnMeasurementLocationClickedAction.
 * Changes made later are not picked up.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.XNative.Droid.CustomViewComponents;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class AssetImageWithMeasurementLocationsCell : RecyclerView.ViewHolder, ViewTreeObserver.IOnGlobalLayoutListener
    {
        public readonly ImageView ImageView;
        private readonly ViewGroup ImageViewGroup;
        public readonly ImageView DeleteImageView;

        public Action<string> OnMeasurementLocationClickedAction { get; set; }

        public List<XYCoordinate> Coordinates;
        private readonly List<MeasurementLocationButtonWithText> measurementLocationButtons;

        public static AssetImageWithMeasurementLocationsCell Create(ViewGroup parent)
        {
            return new AssetImageWithMeasurementLocationsCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.assets_card_cell, parent, false));
        }

        private AssetImageWithMeasurementLocationsCell(View itemView) : base(itemView)
        {
            ImageView = itemView.FindViewById<ImageView>(Resource.Id.assetImageView);
            DeleteImageView = itemView.FindViewById<ImageView>(Resource.Id.deleteImageView);

            ImageViewGroup = itemView.FindViewById<AndroidX.ConstraintLayout.Widget.ConstraintLayout>(Resource.Id.assetImageViewLayout);

            // Both image views start hidden and stay that way until something outside the
            // constructor sets their visibility.
            ImageView.Visibility = DeleteImageView.Visibility = ViewStates.Gone;

            ImageViewGroup.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            measurementLocationButtons = new();
        }

        public void OnGlobalLayout()
        {
            // Removing the listener first makes the drawing run only on the first layout. Later
            // layouts therefore cannot add a second set of buttons to measurementLocationButtons.
            ImageViewGroup.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
            DrawMeasurementLocations();
        }

        private void OnMeasurementLocationButtonClicked(string name)
        {
            // Looks for a different button that is still selected and deselects it, so at most one
            // other button stays selected. The clicked button itself is not changed here.
            var clickedButton = measurementLocationButtons.Find((mlb) => mlb.Name != name && mlb.IsSelected);
            if (clickedButton != null)
            {
                clickedButton.IsSelected = false;
            }
            OnMeasurementLocationClickedAction?.Invoke(name);
        }

        private void DrawMeasurementLocations()
        {
            // If no outside handler is set at this point, every button gets a null callback.
            Action<string> onMeasurementLocationClicked = default;
            if (OnMeasurementLocationClickedAction != null)
            {
                onMeasurementLocationClicked = OnMeasurementLocationButtonClicked;
            }

            // The drawable must be a BitmapDrawable or the cast fails. The bitmap's pixel size and
            // the container's measured size are passed to Setup along with each coordinate.
            var bitmap = ((Android.Graphics.Drawables.BitmapDrawable)ImageView.Drawable).Bitmap;
            foreach (var coordinate in Coordinates)
            {
                var measurementLocationButton = new MeasurementLocationButtonWithText(Microsoft.Maui.ApplicationModel.Platform.AppContext, onMeasurementLocationClicked);
                measurementLocationButtons.Add(measurementLocationButton);
                ImageViewGroup.AddView(measurementLocationButton);
                measurementLocationButton.Setup(bitmap.Width, bitmap.Height, ImageViewGroup.MeasuredWidth, ImageViewGroup.MeasuredHeight, coordinate);
            }
            ImageViewGroup.Invalidate();
        }
    }
}
