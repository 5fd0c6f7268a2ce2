/*
 * Checks the photo limit per asset. Five photos are saved on two other points of the route's
 * asset, the metadata payload is pointed at the numeric point, and the photos presenter is asked
 * for a sixth. The presenter runs against a hand-written view that records what it is shown. That
 * view's BeginTakingPhoto feeds bytes straight back into the presenter and counts each call in
 * Taken, so Taken tells whether the camera was ever opened.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.Metadata;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// The metadata sheet's rule the screen test (Screens/DialogScreenTests) does not take: at most five photos under
// one asset.
public class MetadataTests
{
    /// <summary>The camera screen: taking a photo hands the JPEG bytes back to the presenter.</summary>
    private class PhotoView : IPhotoMetadataView
    {
        /// <summary>
        /// Set after construction because the presenter needs the view first; BeginTakingPhoto
        /// calls back into it through this field.
        /// </summary>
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
    public async Task SixthPhotoUnderOneAssetIsRefused()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        var service = app.Get<IMetaDataService>();
        // Five photos spread over the asset's other points count towards this point's asset.
        foreach (var point in new[] { TestData.SingleChoicePointId, TestData.SingleChoicePointId, TestData.MultiChoicePointId, TestData.MultiChoicePointId, TestData.MultiChoicePointId })
            Assert.True(await service.SaveMetaData(new MetaData(TestData.RouteId, point, MetaDataType.Photo), new byte[] { 1 }));
        // Set before the presenter is created and initialised, so the sixth photo is asked for
        // under the numeric point and this route.
        var payload = app.Get<IMetadataPayload>();
        payload.PointId = TestData.NumericPointId;
        payload.RouteId = TestData.RouteId;

        var view = new PhotoView();
        view.Presenter = new PhotosMetadataPresenter(view);
        view.Presenter.InitView();
        view.Presenter.PhotoButtonTapped();

        // PhotoButtonTapped is not awaited, so the test polls until the alert arrives. The limit
        // alert comes with Taken still 0, which shows the check runs before the camera is opened.
        await Until(() => view.Alert != null);
        Assert.Equal(TK.Metadata.PhotosLimit.Key, view.Alert.Key);
        Assert.Equal(0, view.Taken);
    }
}
