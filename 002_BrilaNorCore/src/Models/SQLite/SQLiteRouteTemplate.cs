/*
 * Row for a route template keyed by Id, holding its name, an ETag and the Rewalkable flag.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.RouteTemplate)]
    public class SQLiteRouteTemplate: IRouteTemplate
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public string ETag { get; set; }

        public bool Rewalkable { get; set; }
    }
}
