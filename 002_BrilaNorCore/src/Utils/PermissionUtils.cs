using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace BrilaNor.Core.Utils
{
	public static class PermissionUtils
	{
		/// <summary>
		/// Returns true only when the final status is Granted.
		/// </summary>
		public static async Task<bool> CheckAndRequestPermission(IPermission p)
		{
			var status = await p.CheckStatusAsync();
			if (status == PermissionStatus.Granted)
				return true;
			
			if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
			{
				// Prompt the user to turn on in settings
				// On iOS once a permission has been denied it may not be requested again from the application
				p.ShowPermissionDeniedAlert();
				return false;
			}

			// The rationale is awaited before every request, including the first, so the system
			// prompt follows it.
			await p.ShowRationaleForPermissionRequest();

			status = await p.RequestAsync();
			if (status != PermissionStatus.Granted)
			{
				// Notify user permission was denied
				p.ShowPermissionDeniedAlert();
			}

			return status == PermissionStatus.Granted;
		}
	}

}
