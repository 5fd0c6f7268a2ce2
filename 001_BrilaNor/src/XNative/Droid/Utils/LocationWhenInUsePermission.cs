/*
 * Implements the core permission interface for foreground location, using MAUI's Permissions API
 * for status checks, requests and rationale checks. The denied alert and the rationale are left to
 * the view, which receives translation keys to display; the rationale passes the Bluetooth
 * location message key.
 */
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Utils;
using System.Threading.Tasks;

namespace BrilaNor.XNative.Droid.Utils
{
    public class LocationWhenInUsePermission : IPermission
    {
        private readonly IPermissionView view;

        public LocationWhenInUsePermission(IPermissionView view)
        {
            this.view = view;
        }

        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        }

        public Task<PermissionStatus> RequestAsync()
        {
            return Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }

        public bool ShouldShowRationale()
        {
            return Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();
        }

        public void ShowPermissionDeniedAlert()
        {
            view.OnShowPermissionDeniedAlert(TK.Devices.LocationPermissionRequired, TK.Devices.LocationPermissionRequiredMessage);
        }

        public Task ShowRationaleForPermissionRequest()
        {
            return view.OnShowRationaleForPermissionRequest(TK.Devices.BluetoothLocationPermissionRequiredMessage);
        }
    }
}
