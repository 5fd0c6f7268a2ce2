/*
 * Operations a download progress message can carry, and the two optional download settings.
 */
namespace BrilaNor.Core.Models
{
    public enum DownloadProgressOperations
    {
        StartDownload,
        SetProgress,
        AnimateTo,
        CompleteDownload,
        UpdateText
    }

    public enum DownloadSettingTypes
    { 
        AssetImages,
        AdditionalFiles,
    }
}
