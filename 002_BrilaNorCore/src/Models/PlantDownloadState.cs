/*
 * Tracks whether a plant is not downloaded, downloaded, or still downloading.
 */
namespace BrilaNor.Core.Models;
public enum PlantDownloadState
{
    NotDownloaded,
    Downloaded,
    Downloading,
}
