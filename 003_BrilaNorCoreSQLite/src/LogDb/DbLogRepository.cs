/*
 * Keeps a SQLite table of DbLog rows capped at 500, removing the row with the smallest
 * AddedToQueueMilliseconds before an insert would go past the cap. Init must run first; until
 * then, Insert, Delete and Peek do nothing, and Peek returns null.
 */
using BrilaNor.Core.Models.SQLite;
using SQLite;
using System;
using System.Linq;

namespace BrilaNor.Core.SQLite.LogDb
{
    public class DbLogRepository : IDbLogRepository
    {
        SQLiteConnection? connection;

        const int MaxLogCount = 500;

        public void Init(string dbFilePath)
        {
            connection =
                new SQLiteConnection(
                    dbFilePath,
                    SQLiteOpenFlags.ReadWrite
                    | SQLiteOpenFlags.Create
                    | SQLiteOpenFlags.FullMutex
                    | SQLiteOpenFlags.SharedCache,
                    true)
                { Tracer = (q) => { }, Trace = false };
            // Creates the DbLog table when the file lacks it, so the other methods work on a new
            // file.
            connection.CreateTable<DbLog>();
        }

        public void Close()
        {
            connection!.Close();
            connection = null;
        }

        public void Insert(DbLog log)
        {
            connection?
                .RunInTransaction(() =>
                {
                    // With 500 rows present, one is deleted and the new one added, leaving 500
                    // rows, all in one transaction.
                    if (connection.Table<DbLog>().Count() >= MaxLogCount)
                    {
                        var oldestLog = Peek();

                        if (oldestLog != null)
                            Delete(oldestLog);
                    }

                    connection.Insert(log);
                });
        }

        public void Delete(DbLog log)
        {
            connection?.Delete(log);
        }

        /// <summary>
        /// Returns the oldest log
        /// </summary>
        public DbLog? Peek()
        {
            // Ascending order puts the smallest timestamp first; an empty table yields null.
            return connection?
                .Table<DbLog>()
                .OrderBy(log => log.AddedToQueueMilliseconds)
                .FirstOrDefault();
        }
    }
}
