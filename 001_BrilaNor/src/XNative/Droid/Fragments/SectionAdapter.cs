using AndroidX.RecyclerView.Widget;

namespace BrilaNor.XNative.Droid.Fragments
{
    /// <summary>
    /// Lists sections as one flat list: each section is a header row followed by its rows.
    /// </summary>
    public abstract class SectionAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type of the header rows; subclasses use other values for their rows.
        /// </summary>
        protected const int SectionHeader = -1;

        protected abstract int NumberOfSections { get; }

        protected abstract int NumberOfRowsInSection(int section);

        public override int ItemCount
        {
            get
            {
                var count = 0;
                for (var section = 0; section < NumberOfSections; section++)
                {
                    count += 1 + NumberOfRowsInSection(section);
                }
                return count;
            }
        }

        /// <summary>
        /// Maps a flat position to its section and row; a header row gives row -1.
        /// </summary>
        protected void GetSectionRow(int position, out int section, out int row, out bool isSectionRow)
        {
            for (section = 0; section < NumberOfSections; section++)
            {
                if (position == 0)
                {
                    row = -1;
                    isSectionRow = true;
                    return;
                }

                position--;
                var rows = NumberOfRowsInSection(section);
                if (position < rows)
                {
                    row = position;
                    isSectionRow = false;
                    return;
                }

                position -= rows;
            }

            row = -1;
            isSectionRow = false;
        }
    }
}
