/*
 * Row holding one answer for a point within a route template, with a Position; both ids are
 * indexed for lookup.
 */
using SQLite;


namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.InspectionPointAnswer)]
    public class SQLiteInspectionPointAnswer
    {
        [Indexed]
        public string? PointId { get; set; }

        [Indexed]
        public string? RouteTemplateId { get; set; }


        public string? Answer { get; set; }
        public int Position { get; set; }
    }
}
