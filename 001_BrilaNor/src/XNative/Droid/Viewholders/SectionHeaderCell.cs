/*
 * Section header cell with a title and a subtitle, each of which can be hidden through its own
 * write-only flag.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class SectionHeaderCell : RecyclerView.ViewHolder
    {
        public readonly TextView Title;
        public readonly TextView Subtitle;

        private const int LayoutId = Resource.Layout.cell_section_header;

        public bool ShouldShowTitle
        {
            set
            {
                // Uses Gone rather than Invisible, so a hidden title takes up no space.
                Title.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public bool ShouldShowSubtitle
        {
            set
            {
                Subtitle.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Inflates without attaching to the parent, because RecyclerView adds the view itself.
        /// </summary>
        public static SectionHeaderCell Create(ViewGroup parent)
        {
            return new SectionHeaderCell(LayoutInflater.FromContext(parent.Context).Inflate(LayoutId, parent, false));
        }

        private SectionHeaderCell(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.header_title_text_view);
            Subtitle = itemView.FindViewById<TextView>(Resource.Id.header_description_text_view);
        }
    }
}
