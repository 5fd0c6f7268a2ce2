/*
 * Declares popups a view shows for extension connect, disconnect and fault states, each with
 * cancel and retry button titles, plus a notice for an invalid device model.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.ViewHelpers
{
    public interface IQuickCollectICPStatusErrorDialogs
    {
        /// <summary>
        /// Unlike the disconnect and fault popups, this one takes no message text.
        /// </summary>
        void OnShowConnectExtensionPopup(XString title, XString cancelButtonTitle, XString retryButtonTitle);
        void OnShowDisconnectExtensionPopup(XString title, XString message, XString cancelButtonTitle, XString retryButtonTitle);
        void OnShowFaultExtensionPopup(XString title, XString message, XString cancelButtonTitle, XString retryButtonTitle);
        void OnQcInvalidDeviceModel(string exepctedModelNumber);
    }
}
