using System.Collections.Generic;

namespace BrilaNor.Core.Api.AssetImage
{
    /// <summary>
    /// The files ("things") attached to an asset.
    /// </summary>
    public class AssetThing
    {
        public List<Thing>? Things { get; set; }
    }

    /// <summary>
    /// One attached file; the reference image carries the tag "brareto_reference_image".
    /// </summary>
    public class Thing
    {
        public List<string> Tags { get; set; }
        public string LastModified { get; set; }
        public string NodeId { get; set; }
        public string FileId { get; set; }
        public string ContentUrl { get; set; }
        public AssetImageMetaData Metadata { get; set; }
    }
}
