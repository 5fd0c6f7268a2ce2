/*
 * Key–value setting row, with Key as the primary key and the value stored as text.
 */
using SQLite;

namespace  BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.Setting)]
    public class SQLiteSetting:ISQLiteSetting
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
