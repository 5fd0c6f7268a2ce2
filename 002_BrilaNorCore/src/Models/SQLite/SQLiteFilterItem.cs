/*
 * Maps one filter_item row: an entry linked to its parent by parent_id, indexed by company, with a
 * display name, integer level and selected flag.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("filter_item")]
    public class SQLiteFilterItem
    {
        [PrimaryKey, Column("id")]
        public string Id { get; set; }

        [Column("parent_id")]
        public string ParentId { get; set; }

        [Indexed, Column("company_id")]
        public string CompanyId { get; set; }

        [Column("display_name")]
        public string DisplayName { get; set; }

        [Column("level")]
        public int Level { get; set; }

        [Column("selected")]
        public bool Selected { get; set; }
    }
}
