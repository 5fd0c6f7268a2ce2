using Android.App;
using Android.Content.PM;
using Android.OS;
using BrilaNor.Core.Presenters;
using BrilaNor.XNative.Droid.Fragments.Routes;
using ZXing.Mobile;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    /// <summary>
    /// Scans one QR code with the camera, under QRCodeScannerOverlay, and hands the text to the
    /// presenter, which passes it to the current scan session.
    /// </summary>
    [Activity(Label = "QRScannerActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class QRScannerActivity : BaseCompatActivity, IQRScannerView
    {
        QRScannerPresenter presenter;
        QRCodeScannerOverlay overlay;
        MobileBarcodeScanner scanner;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            overlay = new QRCodeScannerOverlay(this);
            overlay.FlashlightIcon.Click += (s, a) => presenter.ToggleFlashlight();
            scanner = new MobileBarcodeScanner
            {
                UseCustomOverlay = true,
                CustomOverlay = overlay
            };

            presenter = new QRScannerPresenter(this);
            presenter.InitView();

            // Null when the scan was cancelled.
            var result = await scanner.Scan();
            if (result is null)
            {
                presenter.CloseClicked();
            }
            else
            {
                presenter.ScanFinished(result.Text);
            }
        }

        public void Close()
        {
            RunOnUiThread(Finish);
        }

        public void SetFlashlightIconOn(bool on)
        {
            overlay.FlashlightIcon.Selected = on;
        }

        public void SetFlashlightOn(bool lightOn)
        {
            scanner.Torch(lightOn);
        }

        /// <summary>
        /// The code is linked to several assets of the route; the user picks one of the session's
        /// SelectableAssets. The scan is over, so the select-asset screen takes this one's place.
        /// </summary>
        public void OnShowSelectableAssets()
        {
            StartActivity(typeof(SelectAssetActivity));
            Finish();
        }
    }
}
