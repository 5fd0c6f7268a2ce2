/*
 * Manages the photos attached to one point of a route. It lists their metadata oldest first, lets
 * the user view, delete or add photos, and caps photos per asset. Point and route come from the
 * IMetadataPayload resolved at construction. A successful add or delete invokes
 * payload.OnCountChanged and then InitView, which reloads the list. Thumbnails load on demand:
 * each Photo holds a delegate that fetches the blob and caches the converted image by metadata id.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Metadata;

public class PhotosMetadataPresenter
{
    private readonly IPhotoMetadataView view;
    private readonly IMetaDataService metaDataService;
    private readonly IMetadataPayload payload;

    private List<Photo> photos;
    private const int MaxNrOfPhotosPerAsset = 5;
    /// <summary>
    /// Keyed by metadata id, it holds whatever object the view's factory built from the image
    /// bytes.
    /// </summary>
    private readonly Dictionary<string, object> thumbnailCache;

    private readonly ISQLiteHierarchyRepository hierarchyRepository;

    public PhotosMetadataPresenter(IPhotoMetadataView view)
    {
        this.view = view;

        this.metaDataService = TinyIoC.CoreIocContainer.Resolve<IMetaDataService>();
        this.payload = TinyIoC.CoreIocContainer.Resolve<IMetadataPayload>();
        this.hierarchyRepository = TinyIoC.CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();

        thumbnailCache = new Dictionary<string, object>();
    }

    public async void InitView()
    {
        List<IMetaData> metadatas = await metaDataService.GetAllByPointId(MetaDataType.Photo, payload.PointId, payload.RouteId);
        metadatas = metadatas.OrderBy(m => m.TimeStamp).ToList();

        photos = metadatas.Select(metadata => Photo.FromMetadata(metadata, GetThumbnail(metadata))).ToList();
        // The view gets a copy of the list, so later additions to photos do not change the list it
        // holds.
        view.ShowThumbnails(new List<Photo>(photos));

        view.SetAutomationIds("Metadata.button_photo");
    }

    public void PhotoTapped(string metadataId)
    {
        var actions = new List<XString> { TK.Metadata.ViewImage, TK.Delete, TK.CancelButtonTitle };
        // The result is an index into actions: 0 views the photo, 1 deletes it, and 2 (cancel) or
        // any other value does nothing.
        view.ShowPhotoActions(actions, result =>
        {
            if (result == 0)
            {
                ViewPhoto(metadataId);
            }
            else if (result == 1)
            {
                RemovePhotos(new string[] { metadataId });
            }
        });
    }

    public async void PhotoButtonTapped()
    {
        var photoCount = await GetAssetPhotoCount();
        // The limit counts photos across every point under the owning asset, not only this point.
        if (photoCount >= MaxNrOfPhotosPerAsset)
        {
            view.ShowAlert(TK.Metadata.LimitReached, TK.Metadata.PhotosLimit, TK.OKButtonTitle);
            return;
        }

        if (!CameraUtils.CheckCameraAvailable(view) ||
            !await PermissionUtils.CheckAndRequestPermission(new CameraPermission(view)))
        {
            return;
        }

        await view.BeginTakingPhoto();
    }

    /// <summary>
    /// Looks at most two levels up. A parent asset is counted directly, otherwise the grandparent
    /// is checked. If neither is an asset, it returns MaxNrOfPhotosPerAsset + 1 so that
    /// PhotoButtonTapped refuses the photo.
    /// </summary>
    private async Task<int> GetAssetPhotoCount()
    {
        var child = await hierarchyRepository.GetNodeById(payload.PointId, payload.RouteId);
        var parent = await hierarchyRepository.GetNodeById(child.ParentId, payload.RouteId);

        if (parent.Type == Models.SQLite.NodeType.Asset)
            return await CountAssetMedia(parent, payload.RouteId);

        var grandParent = await hierarchyRepository.GetNodeById(parent.ParentId, payload.RouteId);
        if (grandParent.Type != Models.SQLite.NodeType.Asset)
            return MaxNrOfPhotosPerAsset + 1;

        return await CountAssetMedia(grandParent, payload.RouteId);
    }

    private async Task<int> CountAssetMedia(INode asset, string routeId)
    {
        var pointIds = await hierarchyRepository.GetPointsUnderAsset(asset.Id, routeId);
        return await metaDataService.CountAssetMedia(MetaDataType.Photo, pointIds, payload.RouteId);
    }

    public async void AddPhoto(byte[] jpegData)
    {
        var metaData = new MetaData(payload.RouteId, payload.PointId, MetaDataType.Photo, null, null) { MIMEType = "image/jpeg" };
        if (await metaDataService.SaveMetaData(metaData, jpegData))
        {
            photos.Add(Photo.FromMetadata(metaData, GetThumbnail(metaData)));
            payload.OnCountChanged?.Invoke();

            // Reset view
            InitView();
        }
    }

    public async void RemovePhotos(params string[] metadataIds)
    {
        var message = metadataIds.Length == 1
            ? TK.Metadata.ConfirmDeleteMetadataImage
            : TK.Metadata.ConfirmDeleteMetadataImages(metadataIds.Length);

        // Nothing is deleted unless the user confirms. The message is singular for one id and
        // includes the count otherwise.
        if (!await view.ConfirmDeletePhotos(message))
        {
            return;
        }

        // The deletions run concurrently, and all must finish before the count callback and the
        // reload.
        var deleteTasks = metadataIds.Select(metadataId => metaDataService.DeleteMetaData(metadataId));
        await Task.WhenAll(deleteTasks);

        payload.OnCountChanged?.Invoke();

        // Reset view
        InitView();
    }

    /// <summary>
    /// Indexes are positions in photos as last loaded by InitView, which orders them by timestamp.
    /// </summary>
    public void RemovePhotos(params int[] indexes)
    {
        RemovePhotos(indexes.Select(index => photos[index].MetadataId).ToArray());
    }

    public async void ViewPhoto(string metadataId)
    {
        byte[] blob = null;

        // Only ids in the loaded list are opened, and a missing record or blob shows nothing. The
        // title uses the current culture's "G" date/time pattern.
        if (photos.FirstOrDefault(m => m.MetadataId == metadataId) is { } thePhoto)
        {
            IMetaData metaData;
            if ((metaData = await metaDataService.GetById(metadataId)) is not null && (blob = await metaDataService.GetBlob(metaData)) is not null)
            {
                view.ShowInFullscreen(blob, title: metaData.TimeStamp.DateTime.ToString(format: "G"));
            }
        }
    }

    /// <summary>
    /// The returned delegate takes a factory that turns image bytes into a view object and a
    /// completion that receives that object. On a cache miss it fetches the blob; if the blob is
    /// null, the completion receives null.
    /// </summary>
    private Action<Func<byte[], object>, Action<object>> GetThumbnail(IMetaData metadata)
    {
        return async (factory, completion) =>
        {
            if (!thumbnailCache.TryGetValue(metadata.Id, out var thumbnail))
            {
                var blob = await metaDataService.GetBlob(metadata);
                if (blob is not null)
                {
                    thumbnail = factory(blob);
                    lock (metadata.Id)
                    {
                        // Check if another thread has already added
                        if (!thumbnailCache.ContainsKey(metadata.Id))
                        {
                            thumbnailCache.Add(metadata.Id, thumbnail);
                        }
                    }
                }
            }

            completion?.Invoke(thumbnail);
        };
    }
}

/// <summary>
/// Pairs a metadata id with its deferred thumbnail loader.
/// </summary>
public class Photo
{
    public Action<Func<byte[], object>, Action<object>> GetThumbnail { get; set; }
    public string MetadataId { get; set; }

    public static Photo FromMetadata(IMetaData metaData, Action<Func<byte[], object>, Action<object>> factory)
    {
        return new Photo { GetThumbnail = factory, MetadataId = metaData.Id };
    }
}
