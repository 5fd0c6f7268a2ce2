/*
 * Shows photo thumbnails from a collection its owner keeps, decoding each one from JPEG bytes. On
 * bind, the adapter asks the Photo for its thumbnail, passing Icon.FromJpegData as the decoder. In
 * the callback it applies the bitmap and rotation to the row's image button. A click hands the
 * whole Photo, not just an id, to the owner's callback.
 */
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters.Metadata;
using BrilaNor.XNative.Droid.Services;
using System.Collections.ObjectModel;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData;

class PhotoCollectionAdapter : RecyclerView.Adapter
{
    private readonly ObservableCollection<Photo>? thumbNailItems;
    private readonly Action<Photo>? onThumbnailClicked;

    public PhotoCollectionAdapter(
        ref ObservableCollection<Photo>? thumbNailItems,
        Action<Photo>? onThumbnailClicked
    )
    {
        this.thumbNailItems = thumbNailItems;
        this.onThumbnailClicked = onThumbnailClicked;
    }

    /// <summary>
    /// A null collection shows as an empty list.
    /// </summary>
    public override int ItemCount => thumbNailItems?.Count ?? 0;
    
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is PhotoViewHolder pVh)
        {
            var item = thumbNailItems?.ElementAtOrDefault(position);
            if (item != null)
            {
                // Any result that is not an Icon, including null, leaves the image as it was.
                item.GetThumbnail(Icon.FromJpegData, result =>
                {
                    if (result is Icon icon)
                    {
                        pVh.ThumbnailImage.SetImageBitmap(icon.Bitmap);
                        // Rotation is set on the view, not the bitmap, using the angle
                        // GetImageOrientation reads from the same bytes.
                        pVh.ThumbnailImage.Rotation = icon.Rotation;
                    }
                });
            }
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var photoIcon = new PhotoViewHolder(LayoutInflater.FromContext(parent.Context)!
            .Inflate(Resource.Layout.item_photo_icon, parent, false)!);
        
        // The position is read at click time because holders are reused; a stale or -1 position
        // gives null and the click is ignored.
        photoIcon.ThumbnailImage.Click += delegate(object? sender, EventArgs args)
        {
            var item = thumbNailItems?.ElementAtOrDefault(photoIcon.BindingAdapterPosition);
            
            if (item != null)
            {
                onThumbnailClicked?.Invoke(item);
            }
        };
        
        return photoIcon;
    }

    private class PhotoViewHolder : RecyclerView.ViewHolder
    {
        public readonly ImageButton ThumbnailImage;

        public PhotoViewHolder(View view) : base(view)
        {
            ThumbnailImage = view.FindViewById<ImageButton>(Resource.Id.photo_icon)!;
        }
    }
    
    private class Icon
    {
        public Bitmap? Bitmap { get; set; }
        public float Rotation { get; set; }
            
        /// <summary>
        /// BitmapFactory.DecodeByteArray returns null for undecodable data, which is why Bitmap is
        /// nullable.
        /// </summary>
        public static Icon FromJpegData(byte[] jpegData)
        {
            return new Icon
            {
                Bitmap = BitmapFactory.DecodeByteArray(jpegData, 0, jpegData.Length),
                Rotation = AndroidFileUtils.GetImageOrientation(jpegData)
            };
        }
    }
}
