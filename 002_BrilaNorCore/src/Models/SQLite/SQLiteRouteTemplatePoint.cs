/*
 * Links a point to a route template at a position, one row per pair, with both ids indexed and no
 * key.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.RouteTemplatePoint)]
    public class SQLiteRouteTemplatePoint
    {
        [Indexed, Column("route_template_id")]
        public string RouteTemplateId { get; set; }

        [Indexed, Column("point_id")]
        public string PointId { get; set; }

        [Column("position")]
        public int Position { get; set; }
    }
}
