/*
 * Describes a stored file: server and local ids, extension, last-modified string, tags, name,
 * owning node id and metadata. IFileRepository looks asset images up by this info.
 */
using System.Collections.Generic;

namespace BrilaNor.Core.Models
{
    public interface IFileInfo
    {
        string? Id { get; set; }
        string? BrilaNorLocalId { get; set; }
        string? FilenameExtension { get; set; }
        string? LastModified { get; set; }
        /// <summary>
        /// The additional files API always sets this to BrilaNorInfo.
        /// </summary>
        string? Tags { get; set; }
        string? FileName { get; set; }
        string NodeId { get; set; }
        IFileMetaData MetaData { get; }
    }

    /// <summary>
    /// Maps string keys to XY measurement locations on the file.
    /// </summary>
    public interface IFileMetaData
    {
        Dictionary<string, XYCoordinate> MeasurementLocations { get; set; }
    }
}
