/*
 * Reads quick-collect tags and groups nodes that share one. Tag strings are comma-separated, and
 * whitespace around each part is ignored. Nodes with the same parent and the same trimmed tag
 * share a group, and every untagged node forms its own group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.Models;

public static class QuickCollectUtils
{
    /// <summary>
    /// Example: " a, __quickCollect1 ,b" gives "__quickCollect1"; a null input gives null, and a
    /// string with no part starting with the prefix gives null.
    /// </summary>
    public static string? GetQCTagFromTags(string tags)
    {
        var normalizedTags = tags?.Trim();
       
        if (normalizedTags is null)
        {
            return null;
        }
        var parts = normalizedTags.Split(',');

        var normalizedTagsEnum = parts?.Select(part => part.Trim());

        if (normalizedTagsEnum is null)
        {
            return null;
        }

        // The prefix test is culture-sensitive and case-sensitive, and returns the first match in
        // tag order.
        return normalizedTagsEnum.FirstOrDefault(tag => tag.StartsWith("__quickCollect", StringComparison.CurrentCulture));
    }

    /// <summary>
    /// Trims the tag and treats null, empty or whitespace-only as no tag.
    /// </summary>
    private static string? QCTagOrNull(string tag) {
        tag = tag?.Trim();
        if(!string.IsNullOrEmpty(tag)) {
            return tag;
        }
        return null;
    }

    public static IEnumerable<IEnumerable<INode>> GroupQuickCollectPoints(IEnumerable<INode> nodes)
    {
        string GroupingKey(INode node)
        {
            var qcTag = QCTagOrNull(node.QuickCollectTag);
            if (qcTag is null)
            {
                // An untagged node is keyed by its own Id, so it lands in a group of one unless
                // another key happens to equal that Id.
                return node.Id;
            } else
            {
                // Example: parent "P1" with tag "__quickCollectA" gives the key
                // "P1__quickCollectA", shared by all siblings with that tag.
                return node.ParentId + qcTag;
            }
        }

        // GroupBy is deferred, so nodes are read each time the result is enumerated; groups follow
        // the order in which each key first appears.
        var groupedNodes = nodes.GroupBy(GroupingKey);

        return groupedNodes;
    }
}
