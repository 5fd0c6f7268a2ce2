/*
 * RecyclerView adapter that shows each note's text from a collection its owner keeps. It reads
 * that collection on every count, bind and click, so the owner only has to change the collection
 * and call notify. A click on a row is mapped back to the note's metadata id.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters.Metadata;
using System.Collections.ObjectModel;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData;

class NoteCollectionAdapter : RecyclerView.Adapter
{
    private readonly ObservableCollection<Note>? thumbnailItems;
    private readonly Action<string>? onThumbnailClicked;

    public NoteCollectionAdapter(
        ref ObservableCollection<Note>? thumbnailItems,
        Action<string>? onThumbnailClicked
    )
    {
        this.thumbnailItems = thumbnailItems;
        this.onThumbnailClicked = onThumbnailClicked;
    }

    /// <summary>
    /// A null collection shows as an empty list.
    /// </summary>
    public override int ItemCount => thumbnailItems?.Count ?? 0;
    
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is NoteViewHolder viewHolder)
        {
            // ElementAtOrDefault gives null for a position outside the collection, so such a bind
            // is skipped instead of throwing.
            var note = thumbnailItems?.ElementAtOrDefault(position);
            if (note != null)
            {
                viewHolder.PreviewText.Text = note.TextContent;
            }
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var noteIcon = new NoteViewHolder(LayoutInflater.FromContext(parent.Context)
            .Inflate(Resource.Layout.item_note, parent, false));
        
        noteIcon.ItemView.Click += delegate(object? sender, EventArgs args)
        {
            // The position is read when the click happens, not when the holder is made, because
            // holders are reused for other rows; NO_POSITION (-1) gives null and the click is
            // ignored.
            var item = thumbnailItems?.ElementAtOrDefault(noteIcon.BindingAdapterPosition);
            
            if (item != null)
            {
                onThumbnailClicked?.Invoke(item.MetadataId);
            }
        };
        
        return noteIcon;
    }
    
    private class NoteViewHolder : RecyclerView.ViewHolder
    {
        public readonly TextView PreviewText;

        public NoteViewHolder(View view) : base(view)
        {
            // Only the preview text is shown per row.
            PreviewText = view.FindViewById<TextView>(Resource.Id.textView3)!;
        }
    }
}
