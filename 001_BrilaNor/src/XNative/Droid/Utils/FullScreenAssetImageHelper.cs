/*
 * Opens an image full screen by passing the ImageView's bitmap and the JSON-serialized coordinate
 * to a new AssetImageFragment as a fragment result. The fragment is then added over the activity's
 * content and placed on the back stack.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.Fragment.App;
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Fragments.AssetImages;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class FullScreenAssetImageHelper
    {
        public static void OpenFullScreenImage(this FragmentManager fragmentManager, ImageView assetImageView, XYCoordinate coordinate = null)
        {
            var assetImageFragment = new AssetImageFragment();

            var bundle = new Bundle();

            // The view must hold a BitmapDrawable; any other drawable makes the cast null.
            var bitmapDrawable = assetImageView.Drawable as BitmapDrawable;
            bundle.PutParcelable("AssetImage", bitmapDrawable.Bitmap);

            bundle.PutString("MeasurementLocation", Json.Serialize(coordinate));

            // Set before the fragment is added; the FragmentManager holds the result until a
            // listener for this key starts.
            fragmentManager.SetFragmentResult("AssetImageBundleRequest", bundle);

            // Added rather than replaced, so the current screen stays beneath and back removes the
            // image.
            fragmentManager
                    .BeginTransaction()
                    .Add(Android.Resource.Id.Content, assetImageFragment)
                    .AddToBackStack(assetImageFragment.Class.CanonicalName)
                    .Commit();
        }
    }
}
