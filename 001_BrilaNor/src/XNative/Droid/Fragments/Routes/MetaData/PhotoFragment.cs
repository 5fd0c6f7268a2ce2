/*
 * Shows a two-column grid of photo thumbnails with an add button and acts as the Android view for
 * PhotosMetadataPresenter. The presenter is created in the constructor and drives the fragment
 * through the view methods. ShowThumbnails and RemoveThumbnail edit an ObservableCollection whose
 * change event refreshes the adapter. BeginTakingPhoto captures a picture, shrinks it with
 * PhotoHelper and hands the bytes to the presenter. The dialog helpers return early when the
 * fragment has no Context or Activity.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Foundation;
using BrilaNor.Core.Presenters.Metadata;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Context = Android.Content.Context;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Media;
using Android.Widget;
using XString = BrilaNor.Core.Utils.XString;
using BrilaNor.XNative.Droid.Services;
using BrilaNor.XNative.Droid.Extensions;
using XXStringUtil = BrilaNor.XNative.Droid.Utils.StringUtils;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData
{
    public class PhotoFragment : BaseFragment, IPhotoMetadataView, IPermissionView, ICameraAvailabilityCheck
    {
        private RecyclerView recyclerView;
        private ImageButton addPhotoButton;
        private PhotoCollectionAdapter mAdapter;
        /// <summary>
        /// Created once in the constructor and passed by ref to the adapter. The view methods only
        /// change its contents in place.
        /// </summary>
        private ObservableCollection<Photo> photoItems;
        private readonly PhotosMetadataPresenter presenter;
        private readonly ILogger logger;
        private readonly PhotoHelper photoHelper;

        public PhotoFragment()
        {
            photoHelper = new PhotoHelper();
            logger = CoreIocContainer.Resolve<ILogger>();
            presenter = new PhotosMetadataPresenter(this);
            photoItems = new ObservableCollection<Photo>();
            // mAdapter stays null until OnCreateView runs, so collection changes before then are
            // dropped by the null-conditional call.
            photoItems.CollectionChanged += (s, e) => mAdapter?.NotifyDataSetChanged();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Sizes the fragment's root view to the full screen width and half the screen height.
            View.LayoutParameters = new FrameLayout.LayoutParams(Activity!.ScreenWidth(), Activity!.ScreenHeight() / 2);
            base.OnViewCreated(view, savedInstanceState);
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_metadata_photo, container, false);

            addPhotoButton = view.FindViewById<ImageButton>(Resource.Id.btn_photo_button);
            addPhotoButton.Click += (s, a) => presenter.PhotoButtonTapped();

            mAdapter = new PhotoCollectionAdapter(ref photoItems, photo => presenter.PhotoTapped(photo.MetadataId));
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.thumbnails);
            recyclerView.HasFixedSize = true;
            var mLayoutManager = new GridLayoutManager(container!.Context, 2);
            recyclerView.SetLayoutManager(mLayoutManager);
            recyclerView.SetAdapter(mAdapter);
            // InitView runs after the adapter is attached, so any thumbnails the presenter pushes
            // during it appear at once.
            presenter.InitView();
            return view;
        }

        public async Task BeginTakingPhoto()
        {
            if (Context is null)
            {
                return;
            }

            try
            {
                var fileResult = await MediaPicker.CapturePhotoAsync();
                if (fileResult is null)
                {
                    return;
                }

                // GetJpegData returns null when the captured file can't be decoded. An exception
                // anywhere in capture or conversion is logged and shown as a generic error alert.
                var file = await photoHelper.GetJpegData(fileResult);
                presenter.AddPhoto(file);
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Could not create photo meta data file");
                Context.ShowAlert(TK.ErrorOccurred);
            }
        }

        public void ShowInFullscreen(byte[] data, string title)
        {
            var view = ((LayoutInflater)Activity!.GetSystemService("layout_inflater")).Inflate(Resource.Layout.fullscreen_photo_viewer, null);
            var photoView = view.FindViewById<ImageView>(Resource.Id.iv_full_pic);
            var bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
            photoView.SetImageBitmap(bitmap);
            photoView.Rotation = AndroidFileUtils.GetImageOrientation(data);
            var popupWindow = new PopupWindow(view, Activity!.ScreenWidth(), Activity!.ScreenHeight())
            {
                OutsideTouchable = false
            };
            // The close button both dismisses and disposes the popup. Because OutsideTouchable is
            // false, touches outside it don't close it.
            view.FindViewById<ImageButton>(Resource.Id.ib_close).Click += (s, e) =>
            {
                popupWindow?.Dismiss();
                popupWindow?.Dispose();
            };
            popupWindow.ShowAtLocation(View, GravityFlags.Center, 0, 0);
        }

        public void ShowThumbnails(List<Photo> photos)
        {
            // Clearing and then adding raises one collection change per call, and each one
            // triggers a full adapter refresh.
            photoItems.Clear();
            photos.ForEach(photoItems.Add);
        }

        public void RemoveThumbnail(int index)
        {
            // The index is a position in the collection, which follows the order last given to
            // ShowThumbnails.
            photoItems.RemoveAt(index);
        }

        public void ShowAlert(XString title, XString message, XString okTitle)
        {
            if (Context is null)
            {
                return;
            }
            Context?.ShowAlert(title, message, okTitle);
        }

        public void ShowPhotoActions(List<XString> options, System.Action<int> onSelect)
        {
            if (Context is null)
            {
                return;
            }
            Context?.ShowOptionsDialogWithAction(options.TranslateToArray(), onSelect);
        }

        public async Task<bool> ConfirmDeletePhotos(XString message)
        {
            if (Context is null)
            {
                return false;
            }
            var result = await Context.ShowAlertWithResult(message.Translate(), null, TK.CancelButtonTitle.Translate(), TK.Delete.Translate());
            // Returns true only for -1, the value Android uses for a dialog's positive button. A
            // fragment without a Context counts as not confirmed.
            return result == -1;
        }

        public Task OnShowRationaleForPermissionRequest(XString rationale)
        {
            // A detached fragment or a finishing Activity skips the rationale and returns a
            // completed task, so callers awaiting it carry on.
            if (!IsAdded || Activity == null || Activity.IsFinishing)
            {
                return Task.CompletedTask;
            }
            return Activity.ShowPermissionRationale(rationale);
        }

        public void OnShowPermissionDeniedAlert(XString title, XString message)
        {
            Activity!.ShowAlert(title, message);
        }

        public bool IsCameraAvailable()
        {
            // Checks for any camera, front or back. Without an Activity or a PackageManager, this
            // reports false.
            return Activity?.PackageManager?.HasSystemFeature("android.hardware.camera.any") ?? false;
        }

        public void ShowNoCameraAvailableAlert()
        {
            if (Activity is null)
            {
                return;
            }
            Activity.ShowAlert(TK.Unsorted.CameraUnavailable);
        }

        public void SetAutomationIds(string photoButtonId)
        {
            addPhotoButton.ContentDescription = photoButtonId;
        }
    }
}
