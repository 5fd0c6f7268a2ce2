/*
 * Feeds a RecyclerView with one audio thumbnail per item of an ObservableCollection<AudioItem>.
 * Each row shows the item's Label as text, and tapping the thumbnail button sends the item's
 * MetadataId through the supplied callback. The adapter keeps the caller's collection instance,
 * and ItemCount and binding read whatever that collection holds when RecyclerView asks; no change
 * notifications are wired here.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.Metadata;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData
{
    internal class AudioCollectionAdapter : RecyclerView.Adapter
    {
        private readonly ObservableCollection<AudioItem> thumbnailItems;
        private readonly Action<string> onThumbnailClicked;

        public AudioCollectionAdapter(ref ObservableCollection<AudioItem> thumbnailItems, Action<string> onThumbnailClicked)
        {
            this.thumbnailItems = thumbnailItems;
            this.onThumbnailClicked = onThumbnailClicked;
        }

        /// <summary>
        /// A null collection counts as empty, so there are zero rows.
        /// </summary>
        public override int ItemCount => thumbnailItems?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AudioViewHolder audioViewHolder)
            {
                // ElementAtOrDefault yields null for a position past the end, so binding is
                // skipped and the holder's earlier text stays.
                var item = thumbnailItems?.ElementAtOrDefault(position);
                if (item != null)
                {
                    audioViewHolder.DurationText.Text = item.Label;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.audio_icon_holder, parent, false);
            var audioIcon = new AudioViewHolder(view);

            // The handler is attached once per holder and reads BindingAdapterPosition at click
            // time, so a recycled holder reports the item it currently shows. NO_POSITION (-1)
            // gives null, so no callback is made.
            audioIcon.ThumbnailImageButton.Click += (sender, args) =>
            {
                var item = thumbnailItems.ElementAtOrDefault(audioIcon.BindingAdapterPosition);
                if (item != null)
                {
                    onThumbnailClicked?.Invoke(item.MetadataId);
                }
            };

            return audioIcon;
        }

        private class AudioViewHolder : RecyclerView.ViewHolder
        {
            public readonly ImageButton ThumbnailImageButton;
            public readonly TextView DurationText;

            public AudioViewHolder(View view) : base(view)
            {
                ThumbnailImageButton = view.FindViewById<ImageButton>(Resource.Id.audio_thumbnail_imagebutton);
                DurationText = view.FindViewById<TextView>(Resource.Id.audio_thumbnail_label);
            }
        }
    }
}
