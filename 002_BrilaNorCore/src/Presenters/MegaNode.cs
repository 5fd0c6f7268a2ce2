/*
 * Holds data only: a MultiNode with its compliance flag, photo, audio and note counts, asset name
 * and a summary flag.
 */
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.Presenters
{
    public class MegaNode
    {
        public MultiNode Node { get; set; }
        public bool HasCompliance { get; set; }
        public int PhotoCount { get; set; }
        public int AudioCount { get; set; }
        public int NoteCount { get; set; }
        public string AssetName { get; set;}
        public bool IsSummary { get; set; }
    }
}
