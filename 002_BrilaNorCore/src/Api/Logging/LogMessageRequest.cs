/*
 * Defines the body of a log upload: one log line with its level, source, session, Unix timestamp,
 * optional error text, device info and a list of name/value parameters.
 */
using System.Collections.Generic;

namespace BrilaNor.Core.Api.Logging
{
    public class LogMessageRequest
    {
        /// <summary>
        /// Device and Params are created here so they start non-null; the string fields and
        /// Timestamp keep their defaults until set.
        /// </summary>
        public LogMessageRequest()
        {
            Device = new();
            Params = new();
        }

        public DeviceInfo Device { get; set; }
        public string SessionId { get; set; }
        public string Source { get; set; }
        public string LogLevel { get; set; }
        public long Timestamp { get; set; }
        public string Message { get; set; }
        public string? Error { get; set; }
        public List<LogParam> Params { get; set; }
    }

    public class LogParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
