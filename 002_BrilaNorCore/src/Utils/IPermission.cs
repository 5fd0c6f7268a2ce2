/*
 * Declares one MAUI permission flow: checking and requesting status asynchronously, deciding on a
 * rationale, and showing denied or rationale messages.
 */
using Microsoft.Maui.ApplicationModel;

namespace BrilaNor.Core.Utils
{
    public interface IPermission
    {
        Task<PermissionStatus> CheckStatusAsync();

        bool ShouldShowRationale();

        Task<PermissionStatus> RequestAsync();

        void ShowPermissionDeniedAlert();

        Task ShowRationaleForPermissionRequest();
    }
}
