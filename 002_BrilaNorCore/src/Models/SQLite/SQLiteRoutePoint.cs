/*
 * Links a point to a route at a position, one row per pair, with both ids indexed and no primary
 * key.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.RoutePoint)]
    public class SQLiteRoutePoint
    {
        [Indexed, Column("route_id")]
        public string RouteId { get; set; }

        [Indexed, Column("point_id")]
        public string PointId { get; set; }

        [Column("position")]
        public int Position { get; set; }
    }
}
