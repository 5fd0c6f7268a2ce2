/*
 * Maps one row of the log table: a string primary key, an indexed queue time in milliseconds, an
 * indexed level and the message as JSON text.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("log")]
    public class DbLog
    {
        [PrimaryKey]
        public string Id { get; set; }
        [Indexed]
        public long AddedToQueueMilliseconds { get; set; }
        [Indexed]
        public string Level { get; set; } 
        public string LogMessageJson { get; set; }
    }
}
