/*
 * Drives the audio tab for one point on a route. It loads the point's audio metadata sorted by
 * time, records new clips, plays one clip at a time, and deletes clips after the user confirms.
 * The in-memory list audios is filled by InitView and is what selection, deletion and the save
 * callback use, so InitView must complete before those handlers run. Recording is limited by a
 * count taken across every point under the owning asset. Each successful save or delete raises the
 * shared payload's OnCountChanged so count labels elsewhere refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Metadata;

public class AudioMetadataPresenter
{
    /// <summary>
    /// The cap applies to all points under the owning asset together, not to each point separately.
    /// </summary>
    private const int MaxNrOfAudiosPerAsset = 5;
    private readonly IAudioView view;
    private readonly IMetadataPayload payload;
    private readonly IMetaDataService metaDataService;
    private readonly IAudioPlayerFactory audioPlayerFactory;
    private readonly IAudioRecorderFactory audioRecorderFactory;
    private readonly ISQLiteHierarchyRepository hierarchyRepository;
    /// <summary>
    /// Set only by InitView. OnAudioSelected, OnDeleteAudio and the recording-finished handler all
    /// dereference it.
    /// </summary>
    private List<IMetaData> audios;
    /// <summary>
    /// Every player created for playback stays here until CleanupAudioPlayers runs, so stopping and
    /// cleanup reach older players too.
    /// </summary>
    private readonly List<IAudioPlayer> audioPlayers = new();
    /// <summary>
    /// Holds the active recorder. It is reset to null when a recording finishes.
    /// </summary>
    private IAudioRecorder audioRecorder;
    /// <summary>
    /// Passed to the recorder factory as the length limit for each new recording.
    /// </summary>
    private static readonly TimeSpan MaxAudioLengthSeconds = TimeSpan.FromSeconds(30);

    public AudioMetadataPresenter(IAudioView view)
    {
        this.view = view;
        metaDataService = CoreIocContainer.Resolve<IMetaDataService>();
        audioPlayerFactory = CoreIocContainer.Resolve<IAudioPlayerFactory>();
        payload = CoreIocContainer.Resolve<IMetadataPayload>();
        audioRecorderFactory = CoreIocContainer.Resolve<IAudioRecorderFactory>();
        hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
    }

    public async void InitView()
    {
        var audioItems = await metaDataService.GetAllByPointId(MetaDataType.Audio, payload.PointId, payload.RouteId);
        // Sorting by TimeStamp puts the oldest clip first, so clips saved later and appended at
        // the end keep the order.
        audios = audioItems.OrderBy(item => item.TimeStamp).ToList();
        view.SetAudioItems(audios.Select(AudioItem.FromMetadata).ToList());
        view.SetAutomationIds("Metadata.button_audio");
    }

    private string ToTimeString(double seconds)
    {
        // Formats only minutes and seconds. For example, 75 seconds gives 01:15; whole hours are
        // not shown, so minutes beyond 59 wrap.
        return TimeSpan.FromSeconds(seconds).ToString("mm\\:ss");
    }

    public async void OnRecordButtonTapped()
    {
        // The limit check runs before the permission prompt, so when the asset is full the alert
        // appears without asking for the microphone.
        if (await GetAssetAudioCount() >= MaxNrOfAudiosPerAsset)
        {
            view.ShowAlert(TK.Metadata.AudiosLimit, TK.OKButtonTitle);
            return;
        }

        var hasPermission = await PermissionUtils.CheckAndRequestPermission(new MicrophonePermission(view));
        if (!hasPermission)
        {
            return;
        }

        // Stops any recorder that is still running before a new one replaces the field.
        audioRecorder?.StopRecording();

        audioRecorder = audioRecorderFactory.Create(MaxAudioLengthSeconds);

        // Each elapsed-seconds event updates the visible recording timer.
        audioRecorder.OnElapsedSeconds += seconds => { view.SetRecordingTimeLabel(ToTimeString(seconds)); };

        // Saves the clip as audio metadata for the payload's route and point, with its length and
        // MIME type. Only when the save succeeds is the clip added to the list and view and the
        // counts refreshed. In either case the recorder is cleared and the record button is
        // restored.
        audioRecorder.OnFinishedRecording += async () =>
        {
            var audio = new MetaData(payload.RouteId, payload.PointId, MetaDataType.Audio)
            {
                AudioLength = ToTimeString(audioRecorder.ElapsedSeconds), MIMEType = audioRecorder.AudioMimeType
            };
            var saveSucceeded = await metaDataService.SaveMetaData(audio, audioRecorder.RecordedAudio);
            if (saveSucceeded)
            {
                audios.Add(audio);
                view.AddAudioItem(AudioItem.FromMetadata(audio));
                payload.OnCountChanged?.Invoke();
            }

            audioRecorder = null;

            view.HideRecordingTimeLabel();
            view.ShowRecordButton();
        };

        // Both handlers are attached before recording starts, so no tick or finish event can
        // arrive unhandled.
        audioRecorder.StartRecording();
        view.ShowStopButton();
    }

    /// <summary>
    /// Count the number of audio files connected to the parent asset.
    /// </summary>
    private async Task<int> GetAssetAudioCount()
    {
        // Walks up from the point. If the parent is an asset, that asset is counted; otherwise the
        // grandparent is tried.
        var currentPoint = await hierarchyRepository.GetNodeById(payload.PointId, payload.RouteId);
        var currentPointParent = await hierarchyRepository.GetNodeById(currentPoint.ParentId, payload.RouteId);
        if (currentPointParent.Type == NodeType.Asset)
        {
            return await CountAssetMedia(currentPointParent, payload.RouteId);
        }

        var possibleAsset = await hierarchyRepository.GetNodeById(currentPointParent.ParentId, payload.RouteId);
        if (possibleAsset.Type != NodeType.Asset)
        {
            // No asset was found within two levels. Returning one over the cap makes the caller
            // show the limit alert and refuse to record.
            return MaxNrOfAudiosPerAsset + 1;
        }

        return await CountAssetMedia(possibleAsset, payload.RouteId);
    }

    private async Task<int> CountAssetMedia(INode asset, string routeId)
    {
        // Gathers the ids of all points under the asset so their audio metadata is counted
        // together.
        var assetPointIds = await hierarchyRepository.GetPointsUnderAsset(asset.Id, routeId);
        return await metaDataService.CountAssetMedia(MetaDataType.Audio, assetPointIds, payload.RouteId);
    }

    public void StopRecording()
    {
        audioRecorder?.StopRecording();
    }

    public void StopPlayback()
    {
        // Iterates over a copy rather than the live list.
        foreach (var audioPlayer in new List<IAudioPlayer>(audioPlayers))
        {
            audioPlayer.Stop();
        }
    }

    public void CleanupAudioPlayers()
    {
        foreach (var audioPlayer in new List<IAudioPlayer>(audioPlayers))
        {
            audioPlayer.Cleanup();
        }

        // The players are dropped after cleanup, and later playback creates fresh ones.
        audioPlayers.Clear();
    }

    public async void OnAudioSelected(string metadataId)
    {
        var audio = audios.FirstOrDefault(audio => audio.Id == metadataId);
        if (audio != null)
        {
            // Every existing player is stopped first, so only the newly selected clip is heard.
            foreach (var audioPlayer in new List<IAudioPlayer>(audioPlayers))
            {
                if (audioPlayer != null)
                {
                    audioPlayer.Stop();
                }
            }

            var blob = await metaDataService.GetBlob(audio);
            // The first callback shows the elapsed time on this clip's row; the second hides that
            // label.
            var player = audioPlayerFactory.Create(blob,
                elapsedTime => { view.SetPlaybackElapsedSeconds(ToTimeString(elapsedTime), metadataId); },
                _ => { view.HidePlaybackElapsedSeconds(metadataId); });

            player.Play();
            audioPlayers.Add(player);
        }
    }

    public void OnDeleteAudio(string metadataId)
    {
        // Deletion runs only if the user confirms. The same result flag then carries the service's
        // success, so the list, the view and the counts change only when both are true.
        view.ConfirmDelete(TK.Metadata.DeleteMetaConfirmation.Invoke(TK.Metadata.AudioSmall), TK.Delete,
            TK.CancelButtonTitle, async result =>
            {
                if (result)
                {
                    result = await metaDataService.DeleteMetaData(metadataId);
                }

                if (result)
                {
                    audios.RemoveAll(md => md.Id == metadataId);
                    view.RemoveAudioItem(metadataId);
                    payload.OnCountChanged?.Invoke();
                }
            });
    }

    public void AudioTapped(string metadataId)
    {
        // Option indexes follow the list order: 0 plays and 1 deletes. Cancel (2), or any other
        // value, does nothing.
        view.SelectNoteAction(new List<XString>
        {
            TK.Metadata.ListenToAudio, TK.Metadata.DeleteMetadataOfType(TK.Metadata.AudioSmall), TK.CancelButtonTitle
        }, selectedOption =>
        {
            switch (selectedOption)
            {
                case 0:
                    OnAudioSelected(metadataId);
                    break;
                case 1:
                    OnDeleteAudio(metadataId);
                    break;
            }
        });
    }
}
