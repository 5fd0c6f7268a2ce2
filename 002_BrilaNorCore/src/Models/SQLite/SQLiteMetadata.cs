/*
 * Row for a note or media item tied to a route and point, keyed by Id, with upload state in Synced
 * and SyncedTimestamp.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.Metadata)]
    public class SQLiteMetadata : IMetaData, IBraretoMeasurement
    {
        [PrimaryKey]
        public string? Id { get; set; }

        public string Note { get; set; }

        [Indexed]
        public string RouteId { get; set; }

        public string PointId { get; set; }

        public string AudioLength { get; set; }

        [Indexed]
        public bool Synced { get; set; }
        public DateTime? SyncedTimestamp { get; set; }

        public MetaDataType Type { get; set; }

        public string MIMEType { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
    }
}
