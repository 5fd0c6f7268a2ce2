/*
 * Shows a bitmap in a dialog and, if a measurement location comes with it, overlays a marker
 * button on the image. The image and location do not come from arguments. OnCreateView registers
 * this fragment as the result listener for BundleRequestKey, and OnFragmentResult then reads the
 * bitmap parcel and a JSON-encoded coordinate from the bundle. After that, every layout change
 * re-runs the marker setup on the main thread. The setup uses the bitmap's pixel size and the
 * image view's measured size, so the marker follows the displayed scale. The close button pops the
 * back stack.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.AssetImages;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.CustomViewComponents;
using ZXing.Mobile;

namespace BrilaNor.XNative.Droid.Fragments.AssetImages
{
    public class AssetImageFragment : DialogFragment, AndroidX.Fragment.App.IFragmentResultListener, View.IOnLayoutChangeListener, IAssetImageView
    {
        /// <summary>
        /// Bundle keys shared with the code that sends the result. The sender must use these exact
        /// strings, or OnFragmentResult finds nothing under them.
        /// </summary>
        public const string AssetImageKey = "AssetImage";
        public const string MeasurementLocationKey = "MeasurementLocation";
        public const string BundleRequestKey = "AssetImageBundleRequest";

        private ImageButton closeButton;
        private ImageView assetImageView;
        private MeasurementLocationButtonWithText mlb;
        private RelativeLayout assetImageViewGroup;
        private Bitmap bitmap;
        private XYCoordinate measurementLocation;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_asset_image, container, false);
            // The layout listener is attached before any result has arrived. Until then
            // measurementLocation is null, so early layout passes only invalidate the group.
            view.AddOnLayoutChangeListener(this);

            // The result is registered on the activity's fragment manager with this fragment as
            // lifecycle owner. A result sent under BundleRequestKey is delivered here through
            // OnFragmentResult.
            Activity.SupportFragmentManager.SetFragmentResultListener(BundleRequestKey, this, this);
            assetImageView = view.FindViewById<ImageView>(Resource.Id.assetImageView);
            closeButton = view.FindViewById<ImageButton>(Resource.Id.btn_close);
            assetImageViewGroup = view.FindViewById<RelativeLayout>(Resource.Id.relativeLayout1);
            closeButton.Click += OnCloseButtonClicked;

            // The presenter is created only after the views are looked up, because
            // SetAutomationIds, called through IAssetImageView, writes to assetImageView and
            // closeButton.
            var presenter = new AssetImagePresenter(this);
            presenter.InitView();

            return view;
        }

        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            Activity.SupportFragmentManager.PopBackStack();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Guards against the button never having been found.
            if (closeButton != null)
            {
                closeButton.Click -= OnCloseButtonClicked;
            }
        }

        public void OnFragmentResult(string key, Bundle bundle)
        {
            bitmap = bundle.GetParcelable(AssetImageKey) as Bitmap;
            assetImageView.SetImageBitmap(bitmap);

            //also we need to get the measurement location
            measurementLocation = Json.Deserialize<XYCoordinate>(bundle.GetString(MeasurementLocationKey));

            // The marker is created once. A later result with a location reuses the existing
            // button, and OnLayoutChange repositions it instead of adding a second one.
            if (measurementLocation != null && mlb == null)
            {
                mlb = new MeasurementLocationButtonWithText(Activity, null);
                assetImageViewGroup.AddView(mlb);
            }
        }

        public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
        {
            // Posted to the main thread, so Setup runs after the current layout pass with the new
            // measured size. Both bitmap and measurementLocation come from the same result.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (measurementLocation != null)
                {
                    // update the settings on the Button
                    mlb.Setup(bitmap.Width, bitmap.Height, assetImageView.MeasuredWidth, assetImageView.MeasuredHeight, measurementLocation);
                }
                // Forces a redraw so the repositioned marker becomes visible.
                assetImageViewGroup.Invalidate();
            });
        }

        public void SetAutomationIds(string imageViewId, string closeButtonId)
        {
            assetImageView.ContentDescription = imageViewId;
            closeButton.ContentDescription = closeButtonId;
        }
    }
}
