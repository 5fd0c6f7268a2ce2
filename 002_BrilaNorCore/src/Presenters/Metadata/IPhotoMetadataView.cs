/*
 * Contract for a photo attachment screen with inherited permission and camera availability checks;
 * taking a photo and confirming deletion are awaited, while the action menu answers through a
 * callback.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Metadata;

public interface IPhotoMetadataView
	:IPermissionView, ICameraAvailabilityCheck
{
	void ShowThumbnails(List<Photo> photos);

	Task BeginTakingPhoto();

	void ShowAlert(XString title, XString message, XString okButtonTitle);

	void ShowInFullscreen(byte[] imageData, string title);

	void ShowPhotoActions(List<XString> options, Action<int> onSelect);

	Task<bool> ConfirmDeletePhotos(XString message);

	void SetAutomationIds(string photoButtonId);
}
