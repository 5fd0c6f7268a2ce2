/*
 * Row shape for an ad hoc route's upload progress, with each property mapped to a named SQLite
 * column.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    public class AdHocRouteStatus
    {
        [Column("routeId")]
        public string RouteId { get; set; }
        [Column("lastMeasurementTimestamp")]
        public DateTimeOffset LastMeasurementTimestamp { get; set; }
        [Column("uploadComplete")]
        public bool UploadComplete { get; set; }
    }
}
