/*
 * Permission type for the MAUI Permissions API that asks Android for both BLUETOOTH_CONNECT and
 * BLUETOOTH_SCAN, each marked as requested at runtime.
 */
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace BrilaNor.XNative.Droid.Utils
{
    public class Bluetooth : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
        {
            ("android.permission.BLUETOOTH_CONNECT", true),
            ("android.permission.BLUETOOTH_SCAN", true)
        }.ToArray();
    }
}
