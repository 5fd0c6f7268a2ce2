/*
 * View contract for editing an asset: show its name, offer link or unlink, scan a QR code and show
 * messages, with permission and camera checks inherited.
 */
namespace BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;

/// <summary>
/// The action the view offers, set through SetLinkAction.
/// </summary>
public enum LinkAction
{
    Link,
    Unlink,
}
public interface IEditAssetView : IPermissionView, ICameraAvailabilityCheck
{
    void SetAssetName(string assetName);
    void SetLinkAction(LinkAction linkAction);
    void BeginScanningQR();
    void ShowMessage(XString title, XString message);
}
