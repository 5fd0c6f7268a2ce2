/*
 * Checks whether device-wide location is on. Below Android 9 the check always passes; otherwise
 * both the GPS provider and the location setting must be enabled, and the view shows a snackbar
 * when either is off.
 */
using Android.OS;
using BrilaNor.Core.Utils;

namespace BrilaNor.XNative.Droid.Utils
{
    public class GlobalLocationUtil : IGlobalLocationUtil
    {
        private readonly IGlobalLocationView view;

        public GlobalLocationUtil(IGlobalLocationView view)
        {
            this.view = view;
        }

        public bool CheckGlobalLocationEnabled()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.P)
            {
                return true;
            }

            if (!view.IsGpsProviderEnabled() || !view.IsLocationEnabled())
            {
                view.ShowNeedLocationPermissionsSnackBar();
                return false;
            }

            return true;
        }
    }
}
