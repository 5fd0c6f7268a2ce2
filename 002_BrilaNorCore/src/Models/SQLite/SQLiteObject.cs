/*
 * Stores a data object as text, with its file name and type, keyed by Id.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.Object)]
    public class SQLiteObject
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Data { get; set; }

        public string Filename { get; set; }

        public ObjectTypes ObjectType { get; set; }
    }
}
