/*
 * Location state checks and the permission snackbar for a view.
 */
namespace BrilaNor.XNative.Droid.Utils
{
    public interface IGlobalLocationView
    {
        bool IsGpsProviderEnabled();
        bool IsLocationEnabled();
        void ShowNeedLocationPermissionsSnackBar();
    }
}
