/*
 * Plain data holders for a sectioned list: each LiveSectionItem has a section name and a list of
 * LiveItem rows, each with a type, a group, text, a value and an image resource string.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public class LiveSectionItem
    {
        public XString SectionName { get; set; }
        public List<LiveItem> Items { get; set; }
    }

    public class LiveItem
    {
        public LiveItemTypes ItemType { get; set; }
        public LiveGroupTypes GroupType { get; set; }
        public XString Text { get; set; }
        public string Value { get; set; }
        public string ImageResource { get; set; }
    }
}
