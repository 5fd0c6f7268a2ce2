/*
 * Pairs image bytes with their metadata and picks a measurement coordinate by point id.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services.AssetImage;
public class AssetImage {
    public byte[]? ImageData { get; set; }
    public IFileMetaData? MetaData { get; set; }

    /// <summary>
    /// The first listed id that has a location wins; the result is null without metadata or without
    /// any match.
    /// </summary>
    public XYCoordinate? GetCoordinate(List<string> pointIds) {
        if (this.MetaData == null || this.MetaData.MeasurementLocations == null) {
            return null;
        }

        foreach (var pid in pointIds)
        {
            if (this.MetaData.MeasurementLocations.TryGetValue(pid, out XYCoordinate? coordinate))
            {
                return coordinate;
            }
        }

        return null;
    }
}
