using System.Collections.Generic;

namespace BrilaNor.Core.Api.AssetImage
{
    /// <summary>
    /// Where to fetch the reference image of an asset; Deleted means the asset has none any more.
    /// </summary>
    public class AssetImageInfo
    {
        public string NodeID { get; set; }
        public string FileID { get; set; }
        public string LastModified { get; set; }
        public string ImageUrl { get; set; }
        public bool Deleted { get; set; }
        public AssetImageMetaData MetaData { get; set; }
    }

    /// <summary>
    /// Measurement location markers on the image, keyed by measurement location id.
    /// </summary>
    public class AssetImageMetaData
    {
        public string BrilaNorLocalId { get; set; }
        public string NodeId { get; set; }
        public Dictionary<string, AssetImageCoordinate> MeasurementLocations { get; set; }
    }

    /// <summary>
    /// A marker's position on the image as the backend sends it; either coordinate may be missing.
    /// </summary>
    public class AssetImageCoordinate
    {
        public double? X { get; set; }
        public double? Y { get; set; }
    }
}
