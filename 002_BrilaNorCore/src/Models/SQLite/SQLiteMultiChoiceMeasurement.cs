/*
 * Stores an answer against an Id. With no primary key, one Id can have several rows.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.MultiChoiceMeasurement)]
    public class SQLiteMultiChoiceMeasurement
    {
        public string Id { get; set; }

        public string Answer { get; set; }
    }
}
