namespace BrilaNor.Core.Api.AdditionalFiles
{
    /// <summary>
    /// A file attached to a point. NodeId and Tags are set on the device, not read from the
    /// server.
    /// </summary>
    public class AdditionalFile
    {
        public string NodeId { get; set; }
        public string Tags { get; set; }
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string LastModified { get; set; }
        public long? ContentLength { get; set; }
        public string ContentType { get; set; }
        public string URL { get; set; }
    }
}
