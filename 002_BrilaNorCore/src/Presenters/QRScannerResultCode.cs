/*
 * Handles a scan in a read-code session by closing the scanner view and then passing the scanned
 * text to the session as its result.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Presenters
{
    public class QRScannerResultCode : IQRResultHandler
    {
        private readonly ReadQRCodeSession session;
        private readonly IQRScannerView view;

        public QRScannerResultCode(IQRScannerView view, ReadQRCodeSession session)
        {
            this.session = session;
            this.view = view;
        }
        public void OnScanQR(string qrCode)
        {
            view.Close();

            session.SetResult(qrCode);
        }
    }
}
