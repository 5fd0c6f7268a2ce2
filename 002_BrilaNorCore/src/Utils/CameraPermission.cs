/*
 * Implements IPermission for the camera. The status, request and rationale checks go to MAUI's
 * Permissions API, and user-facing messages go through the supplied view.
 * PermissionUtils.CheckAndRequestPermission drives these calls in order: check, then alert on an
 * iOS denial, then rationale, then request.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace BrilaNor.Core.Utils
{
    public class CameraPermission : IPermission
    {
        /// <summary>
        /// Used only to show the denial alert and the rationale prompt.
        /// </summary>
        private readonly IPermissionView view;

        public CameraPermission(IPermissionView view)
        {
            this.view = view;
        }

        /// <inheritdoc />
        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Permissions.CheckStatusAsync<Permissions.Camera>();
        }

        /// <inheritdoc />
        public Task<PermissionStatus> RequestAsync()
        {
            return Permissions.RequestAsync<Permissions.Camera>();
        }

        /// <inheritdoc />
        public bool ShouldShowRationale()
        {
            return Permissions.ShouldShowRationale<Permissions.Camera>();
        }

        /// <inheritdoc />
        public void ShowPermissionDeniedAlert()
        {
            view.OnShowPermissionDeniedAlert(TK.Permissions.CameraAccessRequiredTitle,
                TK.Permissions.CameraAccessRequiredMessage);
        }

        /// <inheritdoc />
        public Task ShowRationaleForPermissionRequest()
        {
            // Returns the view's task, so a caller that awaits it can hold the permission request
            // until the rationale is dismissed.
            return view.OnShowRationaleForPermissionRequest(TK.PermissionRequests.RequestCameraAccessReason);
        }
    }
}
