/*
 * Implements IPermission for the microphone on MAUI's Permissions API. Alerts and the rationale go
 * through the supplied view, much as for the camera.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace BrilaNor.Core.Utils
{
	public class MicrophonePermission : IPermission
	{
		private readonly IPermissionView view;

		public MicrophonePermission(IPermissionView view)
		{
			this.view = view;
		}

		/// <inheritdoc />
		public Task<PermissionStatus> CheckStatusAsync()
		{
			return Permissions.CheckStatusAsync<Permissions.Microphone>();
		}

		/// <inheritdoc />
		public Task<PermissionStatus> RequestAsync()
		{
			return Permissions.RequestAsync<Permissions.Microphone>();
		}

		/// <inheritdoc />
		public bool ShouldShowRationale()
		{
			return Permissions.ShouldShowRationale<Permissions.Microphone>();
		}

		/// <inheritdoc />
		public void ShowPermissionDeniedAlert()
		{
			view.OnShowPermissionDeniedAlert(TK.Permissions.MicrophoneAccessRequiredTitle,
				TK.Permissions.MicrophoneAccessRequiredMessage);
		}

		/// <inheritdoc />
		public Task ShowRationaleForPermissionRequest()
		{
			// The rationale text comes from TK.Metadata, not from TK.PermissionRequests.
			return view.OnShowRationaleForPermissionRequest(TK.Metadata.MicrophoneRationale);
		}
	}
}
