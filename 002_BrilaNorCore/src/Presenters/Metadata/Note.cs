/*
 * Turns note metadata into a list row that shows only the note's first line.
 */
using System;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Presenters.Metadata;

public class Note
{
    public string MetadataId { get; set; }
    public string TextContent { get; set; }

    public static Note FromMetadata(IMetaData metaData)
    {
        return new Note
        {
            MetadataId = metaData.Id,
            TextContent = GetFirstLine(metaData.Note)
        };
    }

    private static string GetFirstLine(string s)
    {
        // A null note gives -1 and is returned as null. With text "Pump" + Environment.NewLine +
        // "leak", the row shows "Pump...".
        var newlineIndex = s?.IndexOf(Environment.NewLine, StringComparison.CurrentCulture) ?? -1;
        if (newlineIndex < 0)
        {
            return s;
        }

        return s.Substring(0, newlineIndex) + "...";
    }
}
