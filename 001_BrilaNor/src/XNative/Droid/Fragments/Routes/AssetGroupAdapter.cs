using System.Collections.Generic;
using System.Linq;
using BrilaNor.Core.Presenters;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    /// <summary>
    /// Adds group handling: each group is flattened to a header followed by either its compliance
    /// row or its points.
    /// </summary>
    public class AssetGroupAdapter : AssetAndPointsAdapter
    {
        public void SetAssetGroups(List<AssetPointGroup> groups)
        {
            // Replaces the whole list; callers must notify the adapter afterwards.
            this.items = groups.SelectMany(Flatten).ToList();
        }

        /// <summary>
        /// For when a front-end only update wants to be sent to this adapter to remove the full group and replace it with the updated item,
        /// this function will return the indexes to be able to remove the correct ones from the list.
        /// </summary>
        public bool ReplaceAssetGroup(AssetPointGroup newGroup, out int startIndex, out int lengthBefore, out int lengthAfter)
        {
            lengthBefore = 0;
            lengthAfter = 0;
            // The header row is matched by asset id; only the first match is replaced.
            startIndex = this.items.FindIndex(item => item is AssetPointGroup g && g.AssetId == newGroup.AssetId);
            if (startIndex < 0)
            {
                return false;
            }

            // Lengths are computed before the list changes so the caller can notify remove and
            // insert ranges.
            lengthBefore = Flatten(this.items[startIndex] as AssetPointGroup).Count();
            lengthAfter = Flatten(newGroup).Count();

            // Assumes the stored group's rows follow its header in the same shape Flatten
            // produced.
            this.items.RemoveRange(startIndex, lengthBefore);
            this.items.InsertRange(startIndex, Flatten(newGroup));
            return true;
        }

        private List<IAssetListItem> Flatten(AssetPointGroup group)
        {
            var list = new List<IAssetListItem>() { group };
            // Compliance takes precedence: a group with compliance shows no points, even if it has
            // some.
            if (group.Compliance != null)
            {
                list.Add(group.Compliance);
            }
            else if (group.Points != null)
            {
                group.Points.ForEach(list.Add);
            }

            return list;
        }
    }
}
