/*
 * Controls the metadata screen's tab bar for photos, audio and notes. It opens the tab named by
 * the shared payload's Type and fills the three count labels. Tabs are switched by writing the
 * chosen type back into the payload. The constructor subscribes to the payload's OnCountChanged,
 * so the counts refresh whenever other presenters add or delete items; Cleanup must be called to
 * drop that subscription.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters.Metadata;

public class MetadataPresenter
{
    private readonly IMetadataView view;
    private readonly ISQLiteMetadataRepository metadataRepository;
    private readonly IMetadataPayload payload;

    public MetadataPresenter(IMetadataView view)
    {
        this.view = view;

        metadataRepository = CoreIocContainer.Resolve<ISQLiteMetadataRepository>();

        payload = CoreIocContainer.Resolve<IMetadataPayload>();
        payload.OnCountChanged += OnCountChanged;
    }

    public async void InitView()
    {
        // A type other than the three listed opens no tab, but the counts are still loaded.
        switch (payload.Type)
        {
            case MetaDataType.Photo:
                view.ShowPhotos();
                break;

            case MetaDataType.Note:
                view.ShowNotes();
                break;

            case MetaDataType.Audio:
                view.ShowAudio();
                break;
        }

        await UpdateCounts();
        view.SetAutomationIds("Metadata.value_photo_count", "Metadata.value_audio_count", "Metadata.value_note_count");
    }

    [ExcludeFromCodeCoverage]
    public void Cleanup()
    {
        payload.OnCountChanged -= OnCountChanged;
    }

    private async void OnCountChanged()
    {
        await UpdateCounts();
    }

    private async Task UpdateCounts()
    {
        var photoCount = await GetCount(MetaDataType.Photo);
        var audioCount = await GetCount(MetaDataType.Audio);
        var noteCount = await GetCount(MetaDataType.Note);

        view.SetPhotoCount(photoCount);
        view.SetAudioCount(audioCount);
        view.SetNoteCount(noteCount);
    }

    private async Task<string> GetCount(MetaDataType type)
    {
        // The counts are fetched again for each type, so one refresh makes three repository calls.
        var counts = await metadataRepository.GetCounts(payload.PointId, payload.RouteId);
        var count = counts[type];

        // Zero shows as an empty label instead of 0. For example, 3 gives "3" and 0 gives "".
        return count > 0 ? count.ToString() : string.Empty;
    }

    public void PhotosButtonTapped()
    {
        // Storing the type in the shared payload makes a later InitView open this same tab.
        payload.Type = MetaDataType.Photo;
        view.ShowPhotos();
    }

    public void AudioButtonTapped()
    {
        payload.Type = MetaDataType.Audio;
        view.ShowAudio();
    }

    public void NotesButtonTapped()
    {
        payload.Type = MetaDataType.Note;
        view.ShowNotes();
    }
}
