/*
 * A relative layout that inflates the QR scanner overlay into itself and exposes its flashlight
 * icon, which is looked up on each access.
 */
using Android.Content;
using Android.Widget;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class QRCodeScannerOverlay : RelativeLayout
    {
        public ImageView FlashlightIcon => FindViewById<ImageView>(Resource.Id.btnFlashlight);

        public QRCodeScannerOverlay(Context context) : base(context)
        {
            Inflate(Context, Resource.Layout.qr_scanner_overlay, this);
        }
    }
}
