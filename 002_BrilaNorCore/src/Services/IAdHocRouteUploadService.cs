/*
 * Exposes ad hoc route upload state: an uploading flag, the current status, and an assignable
 * progress callback.
 */
namespace BrilaNor.Core.Services
{
	public interface IAdHocRouteUploadService
	{
		Action<AdHocRouteUploadStatus> OnUploadProgressChanged { get; set; }
		AdHocRouteUploadStatus UploadProgress { get; }
		bool IsUploading { get; }
	}
}
