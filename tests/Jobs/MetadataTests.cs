using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.Metadata;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J20: a note, a photo and an audio clip on a point are stored and counted on the metadata sheet.
public class MetadataTests
{
    /// <summary>The camera screen: taking a photo hands the JPEG bytes back to the presenter.</summary>
    private class PhotoView : IPhotoMetadataView
    {
        public PhotosMetadataPresenter Presenter;
        public byte[] Shown;
        public XString Alert;
        public int Taken;
        public List<Photo> Thumbnails = new();
        public bool IsCameraAvailable() => true;
        public void ShowNoCameraAvailableAlert() { }
        public void OnShowPermissionDeniedAlert(XString title, XString message) { }
        public Task OnShowRationaleForPermissionRequest(XString rationale) => Task.CompletedTask;
        public void ShowThumbnails(List<Photo> photos) => Thumbnails = photos;
        public Task BeginTakingPhoto() { Taken++; Presenter.AddPhoto(new byte[] { 0xFF, 0xD8, 1, 2 }); return Task.CompletedTask; }
        public void ShowAlert(XString title, XString message, XString okButtonTitle) => Alert = message;
        public void ShowInFullscreen(byte[] imageData, string title) => Shown = imageData;
        public void ShowPhotoActions(List<XString> options, Action<int> onSelect) { }
        public Task<bool> ConfirmDeletePhotos(XString message) => Task.FromResult(true);
        public void SetAutomationIds(string photoButtonId) { }
    }

    [Fact]
    public async Task NotePhotoAndAudioAreStoredAndCounted()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        // The points screen fills the payload before it opens the sheet (PointsPresenter.PrepareMetadataPayload).
        var payload = app.Get<IMetadataPayload>();
        payload.PointId = TestData.NumericPointId;
        payload.RouteId = TestData.RouteId;
        payload.Type = MetaDataType.Note;
        var (sheetView, sheet) = FakeView.Create<IMetadataView>();
        new MetadataPresenter(sheetView).InitView();

        // Note: add, type, save.
        var (notesView, notes) = FakeView.Create<INotesView>();
        var (editView, edit) = FakeView.Create<IEditNoteView>();
        var notesPresenter = new NotesMetadataPresenter(notesView);
        var editPresenter = new EditNoteMetadataPresenter(editView);
        notesPresenter.InitView();
        notesPresenter.AddNote();
        editPresenter.InitView();
        editPresenter.ValidateNote("Oil on the floor\nnear the seal");
        editPresenter.NoteChanged("Oil on the floor\nnear the seal");
        await Until(() => edit.Of(nameof(IEditNoteView.DismissEditNoteView)).Count == 1);
        notesPresenter.InitView();
        await Until(() => notes.Of(nameof(INotesView.SetNotes)).Count == 2);
        Assert.Equal("Oil on the floor...", Assert.Single(notes.Last<List<Note>>(nameof(INotesView.SetNotes))).TextContent);
        Assert.True(edit.Last<bool>(nameof(IEditNoteView.SaveButtonEnabled)));

        // Photo: take one, then open it full screen.
        var photoView = new PhotoView();
        var photos = photoView.Presenter = new PhotosMetadataPresenter(photoView);
        photos.InitView();
        photos.PhotoButtonTapped();
        await Until(() => sheet.Of(nameof(IMetadataView.SetPhotoCount)).Any(a => (string)a[0] == "1"));
        await Until(() => photoView.Thumbnails.Count == 1);
        photos.ViewPhoto(photoView.Thumbnails[0].MetadataId);
        await Until(() => photoView.Shown != null);
        Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2 }, photoView.Shown);

        // Audio: record, stop.
        var (audioView, audio) = FakeView.Create<IAudioView>();
        var audioPresenter = new AudioMetadataPresenter(audioView);
        audioPresenter.InitView();
        audioPresenter.OnRecordButtonTapped();
        await Until(() => audio.Of(nameof(IAudioView.SetRecordingTimeLabel)).Any(a => (string)a[0] == "00:01"));
        audioPresenter.StopRecording();
        await Until(() => audio.Of(nameof(IAudioView.AddAudioItem)).Count == 1);
        Assert.Equal("00:01", audio.Last<AudioItem>(nameof(IAudioView.AddAudioItem)).Label);

        await Until(() => sheet.Of(nameof(IMetadataView.SetAudioCount)).Any(a => (string)a[0] == "1"));
        Assert.Equal("1", sheet.Last<string>(nameof(IMetadataView.SetNoteCount)));
        Assert.Equal("1", sheet.Last<string>(nameof(IMetadataView.SetPhotoCount)));
        Assert.Single(sheet.Of(nameof(IMetadataView.ShowNotes)));
    }

    [Fact]
    public async Task SixthPhotoUnderOneAssetIsRefused()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        var service = app.Get<IMetaDataService>();
        // Five photos spread over the asset's other points count towards this point's asset.
        foreach (var point in new[] { TestData.SingleChoicePointId, TestData.SingleChoicePointId, TestData.MultiChoicePointId, TestData.MultiChoicePointId, TestData.MultiChoicePointId })
            Assert.True(await service.SaveMetaData(new MetaData(TestData.RouteId, point, MetaDataType.Photo), new byte[] { 1 }));
        var payload = app.Get<IMetadataPayload>();
        payload.PointId = TestData.NumericPointId;
        payload.RouteId = TestData.RouteId;

        var view = new PhotoView();
        view.Presenter = new PhotosMetadataPresenter(view);
        view.Presenter.InitView();
        view.Presenter.PhotoButtonTapped();

        await Until(() => view.Alert != null);
        Assert.Equal(TK.Metadata.PhotosLimit.Key, view.Alert.Key);
        Assert.Equal(0, view.Taken);
    }
}
