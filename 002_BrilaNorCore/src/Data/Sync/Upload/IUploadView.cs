/*
 * Screen side of an upload: set progress with optional animation, status text and button state. It
 * also shows finished-with-errors or failed-measurement messages, the latter awaited.
 */
using BrilaNor.Core.Components;
using BrilaNor.Core.Utils;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync.Upload
{
    public interface IUploadView
    {

        void OnUploadSetProgress(double progress, bool animated);

        void OnUploadSetStatusText(XString status);

        void OnUploadSetUploadButtonState(SyncButtonState state);

        void OnUploadShowUploadFinishedWithErrors(XString title, XString message);

        Task OnUploadMeasurementsFailed(XString title, XString message, XString extraMessage);
    }
}
