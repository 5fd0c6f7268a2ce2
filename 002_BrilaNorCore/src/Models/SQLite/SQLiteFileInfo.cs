/*
 * Maps one file_info row keyed by Id, holding a file's node, name, extension, tags, modification
 * text and JSON metadata.
 */
using SQLite;
using BrilaNor.Core.Models.Interfaces;
using BrilaNor.Core.Models.Enums;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("file_info")]
    public class SQLiteFileInfo : IFileInfo
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string NodeId { get; set; }

        public string FilenameExtension { get; set; }

        public string LastModified { get; set; }

        public string Tags { get; set; }

        public string FileName { get; set; }

        public string JsonMetadata { get; set; }

        public string BrilaNorLocalId { get; set; }

        /// <summary>
        /// Marked Ignore, so MetaData is never written or read back by SQLite; only the
        /// JsonMetadata string is stored.
        /// </summary>
        [Ignore]
        public IFileMetaData MetaData { get; set; }
    }
}
