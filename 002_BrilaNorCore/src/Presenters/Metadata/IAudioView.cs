/*
 * Contract for an audio recording screen that also inherits permission handling. A presenter fills
 * the list, then adds or removes single items keyed by metadata id, swaps the record and stop
 * buttons, and updates elapsed-time labels for recording and playback.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Metadata;

public interface IAudioView
	:IPermissionView
{
	void SetAudioItems(List<AudioItem> audioItems);
	void AddAudioItem(AudioItem audioItem);
	void RemoveAudioItem(string metadataId);

	void ShowRecordButton();
	void ShowStopButton();

	void SetRecordingTimeLabel(string elapsedTime);
	void HideRecordingTimeLabel();

	void SetPlaybackElapsedSeconds(string elapsedTime, string metadataId);
	void HidePlaybackElapsedSeconds(string metadataId);

	/// <summary>
	/// The answer comes back later through onResult rather than as a return value, so any deletion
	/// has to happen inside that callback.
	/// </summary>
	void ConfirmDelete(XString title, XString deleteTitle, XString cancelTitle, Action<bool> onResult);

	void SelectNoteAction(List<XString> actions, Action<int> selectedOption);

	void ShowAlert(XString alert, XString okLabel);
	void SetAutomationIds(string audioButtonId);
}
