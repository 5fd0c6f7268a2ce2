/*
 * Contracts for QR scanning: a handler that receives a scanned code, and a scanner view that
 * closes, sets flashlight state and icon, and shows selectable assets.
 */
namespace BrilaNor.Core.Presenters;

using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;

public interface IQRResultHandler
{
    void OnScanQR(string qrCode);
}

public interface IQRScannerView
{
    void Close();
    void SetFlashlightIconOn(bool on);
    void SetFlashlightOn(bool lightOn);
    void OnShowSelectableAssets();
}
