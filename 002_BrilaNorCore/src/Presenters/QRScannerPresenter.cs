/*
 * Drives the QR scanner screen. A flashlight flag is toggled and pushed to the view as both the
 * torch state and the icon. Each scan result is routed to a handler chosen by the type of the
 * payload's current session.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters;

public class QRScannerPresenter
{
    private readonly IQRScannerView view;
    private readonly IScanQRPayload scanQRPayload;
    private bool flashlightOn;

    public QRScannerPresenter(IQRScannerView view)
    {
        this.view = view;
        scanQRPayload = CoreIocContainer.Resolve<IScanQRPayload>();
    }

    public void InitView()
    {
        SetFlashlightActive(flashlightOn);
    }

    private void SetFlashlightActive(bool active)
    {
        view.SetFlashlightOn(active);
        view.SetFlashlightIconOn(active);
    }

    public void ToggleFlashlight()
    {
        flashlightOn = !flashlightOn;
        SetFlashlightActive(flashlightOn);
    }

    public virtual void ScanFinished(string result)
    {
        GetHandler()?.OnScanQR(result);
    }

    public void CloseClicked()
    {
        view.Close();
    }

    /// <summary>
    /// A new handler is built for each scan; for any other session type, or none, null is returned
    /// and the scan is ignored.
    /// </summary>
    private IQRResultHandler GetHandler()
    {
        if (scanQRPayload.CurrentSession is FindAssetSession assetSession)
        {
            return new QRScannerSelectAsset(view, assetSession);
        }

        if (scanQRPayload.CurrentSession is ReadQRCodeSession readSession)
        {
            return new QRScannerResultCode(view, readSession);
        }

        return null;
    }
}
