/*
 * Builds the list-row model for one recorded audio clip. It keeps the metadata id for later
 * lookups, shows the clip length as the secondary label, and shows the capture time as the main
 * label in the current culture's general date and long time format.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Presenters.Metadata;

public class AudioItem
{
    public string MetadataId { get; set; }
    public string MainLabel { get; set; }
    public string Label { get; set; }

    public static AudioItem FromMetadata(IMetaData metaData)
    {
        return new AudioItem
        {
            MetadataId = metaData.Id,
            Label = metaData.AudioLength,
            MainLabel = metaData.TimeStamp.DateTime.ToString("G")
        };
    }
}
