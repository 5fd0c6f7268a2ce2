/*
 * Implements IPermission for Bluetooth. Status checks, requests and the rationale query go to the
 * MAUI Permissions API with the Bluetooth permission type. The denial alert and the rationale
 * prompt are shown through the injected view.
 */
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Utils;

namespace BrilaNor.XNative.Droid.Utils
{
    public class BluetoothPermission : IPermission
    {
        readonly IPermissionView view;

        public BluetoothPermission(IPermissionView view)
        {
            this.view = view;
        }

        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Permissions.CheckStatusAsync<Bluetooth>();
        }

        public Task<PermissionStatus> RequestAsync()
        {
            return Permissions.RequestAsync<Bluetooth>();
        }

        public bool ShouldShowRationale()
        {
            return Permissions.ShouldShowRationale<Bluetooth>();
        }

        public void ShowPermissionDeniedAlert()
        {
            // Pairs the Bluetooth title with the same required-permission message that the
            // rationale prompt shows.
            view.OnShowPermissionDeniedAlert(TK.Points.BluetoothTitle, TK.Devices.BluetoothPermissionRequiredMessage);
        }

        public Task ShowRationaleForPermissionRequest()
        {
            return view.OnShowRationaleForPermissionRequest(TK.Devices.BluetoothPermissionRequiredMessage);
        }
    }
}
