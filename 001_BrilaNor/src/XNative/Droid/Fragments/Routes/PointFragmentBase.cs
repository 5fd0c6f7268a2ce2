/*
 * Base class for the point screens. OnCreateView inflates a shared layout, finds its buttons,
 * battery indicator and asset image, and translates the button titles. It hides the measure
 * button, battery indicator and image so that derived fragments can show them. SetupAssetImage
 * decodes an asset picture and, on the main thread, shows it with an optional marker at a
 * measurement location. The widget fields are protected so derived fragments can configure them
 * after the base OnCreateView has run.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using System.Diagnostics;
using System.Threading.Tasks;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using Task = System.Threading.Tasks.Task;
using GoogleAnimation = Google.Android.Material.Animation;
using BrilaNor.XNative.Droid.Activities.Routes;

namespace BrilaNor.XNative.Droid.Fragments.Routes;

using static Resource.Id;

public class PointFragmentBase : BaseFragment
{
    #region Properties
    protected ViewGroup assetImageViewGroup;
    protected Button measureButton;
    protected Button viewDataButton;
    protected ImageView assetImageView;
    protected ConstraintLayout batteryContainer;
    protected ImageView batteryImage;
    protected TextView batteryText;
    protected MultiNode node;

    /// <summary>
    /// Marker over the asset image, kept so later SetupAssetImage calls reuse it.
    /// </summary>
    private MeasurementLocationButtonWithText mlb;

    /// <summary>
    /// Null when the fragment's Context is not a PointsActivity.
    /// </summary>
    protected PointsActivity PointsActivity => Context as PointsActivity;
    #endregion

    #region Lifecycle
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var frag = inflater.Inflate(Resource.Layout.PointFragmentBase, container, false);

        measureButton = frag.FindViewById<Button>(Resource.Id.measureTimeButton);
        measureButton.Text = TK.Points.MeasureButtonTitle.Translate();
        measureButton.Visibility = ViewStates.Gone;
        viewDataButton = frag.FindViewById<Button>(Resource.Id.btnPointsData);
        viewDataButton.Text = TK.Points.ViewCollectedData.Translate();
        batteryContainer = frag.FindViewById<ConstraintLayout>(Resource.Id.batteryIndicatorContainer);
        batteryImage = frag.FindViewById<ImageView>(Resource.Id.batteryImage);
        batteryText = frag.FindViewById<TextView>(Resource.Id.batteryText);
        batteryContainer.Visibility = ViewStates.Gone;
        assetImageView = frag.FindViewById<ImageView>(Resource.Id.assetImageView);
        assetImageView.Visibility = ViewStates.Gone;
        assetImageView.ContentDescription = "Asset.image_asset";
        assetImageViewGroup = frag.FindViewById<ConstraintLayout>(Resource.Id.assetImageViewGroup);
  
        return frag;
    }
    #endregion
    #region Image Handling
    protected void SetupAssetImage(byte[] imageData, XYCoordinate measurementLocation)
    {
        // Decoding runs on the calling thread; only the view changes below are posted to the main
        // thread.
        var bmp = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The fragment may be detached by the time the posted action runs, so it exits without
            // touching any views.
            if(Activity == null)
            {
                return;
            }

            assetImageView.Visibility = ViewStates.Visible;
            assetImageView.SetImageBitmap(bmp);

            if (measurementLocation != null)
            {
                // The marker is created and added once per view, then reused, so repeat calls do not
                // stack markers.
                if (mlb is null || mlb.Parent != assetImageViewGroup)
                {
                    mlb = new MeasurementLocationButtonWithText(Activity);
                    assetImageViewGroup.AddView(mlb);
                }
                // Passes the bitmap's pixel size and the image view's measured size along with the
                // location, so the marker has both the picture's and the view's dimensions.
                mlb.Setup(bmp.Width, bmp.Height, assetImageView.MeasuredWidth, assetImageView.MeasuredHeight, measurementLocation);
            }
            // Requests a redraw of the group so the new image and any marker appear.
            assetImageViewGroup.Invalidate();
        });

    }
    #endregion
}
