/*
 * Holds the display state of one plant row and maps its download state to the accessory control
 * that the row shows.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Presenters.Hierarchy;

public class PlantViewModel
{
    public string Id { get; set; } = default!;
    public string Name { get; set; } = default!;
    public string? Site { get; set; }
    public bool Selected { get; set; }
    public PlantDownloadState DownloadState { get; set; }
    public float DownloadProgress { get; set; }
    public DateTime? LastDownloaded { get; set; }
    
    /// <summary>
    /// NotDownloaded gets a download button, Downloading gets cancel and Downloaded gets info; any
    /// other value gets no accessory.
    /// </summary>
    public AccessoryType AccessoryType => DownloadState switch
    {
        PlantDownloadState.NotDownloaded => AccessoryType.DownloadButton,
        PlantDownloadState.Downloading => AccessoryType.CancelButton,
        PlantDownloadState.Downloaded => AccessoryType.ShowInfo,
        _ => AccessoryType.None
    };
}
