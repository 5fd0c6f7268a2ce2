/*
 * Locates an item by section and row in a sectioned list; a row of -1, set by the one-argument
 * constructor, marks the section header itself.
 */
namespace BrilaNor.XNative.Droid.Utils
{
    public class IndexPath
    {
        public int Section, Row;
        public IndexPath(int section, int row)
        {
            Section = section;
            Row = row;
        }

        public IndexPath(int section)
        {
            Section = section;
            Row = -1;
        }

        public bool IsSectionHeader
        {
            get
            {
                return Row == -1;
            }
        }
    }
}
