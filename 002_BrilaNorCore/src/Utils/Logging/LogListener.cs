/*
 * Stores every non-debug log message in the local log repository as a queued row, ready for a
 * later upload.
 */
using System;
using Foundation;
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;


namespace BrilaNor.Core.Utils.Logging
{
    public class LogListener : ILogListener
    {
        private readonly IDbLogRepository logRepository;

        public LogListener(
            IDbLogRepository logRepository,
            IPingApi pingApi)
        {
            this.logRepository = logRepository;
        }

        public void HandleLogMessage(LogMessage message)
        {
            if (message == null) return;
            if (message.LogLevel == LogLevel.DEBUG) return;

            try
            {
                // The same new ID becomes both the row key and a log.id parameter inside the
                // serialized JSON, which links the two. TryAdd leaves any log.id already present
                // in place.
                string uuid = Guid.NewGuid().ToString();
                message.Parameters?.TryAdd("log.id", new LogParameter("log.id", uuid));

                DbLog dbLog = new DbLog()
                {
                    Id = uuid,
                    AddedToQueueMilliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    Level = message.LogLevel.ToString(),
                    LogMessageJson = Json.Serialize(message)
                };

                // Any failure is swallowed, so a storage error loses that entry but never reaches
                // the code that logged it.
                logRepository.Insert(dbLog);
            }
            catch (Exception) { }
        }


    }
}
