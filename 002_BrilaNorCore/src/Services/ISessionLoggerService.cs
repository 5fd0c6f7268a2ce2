/*
 * Collects session log entries that carry a category, a type and optional name-value parameters,
 * and returns all logs as one string. Category defaults to General and type defaults to Info.
 */
namespace BrilaNor.Core.Services
{
    public static class SessionLoggerCategories
    {
        public const string General = "General";
    }

    public enum SessionLoggerType
    {
        Info,
        Error,
        Warning
    }

    public interface ISessionLoggerService
    {
        void AddToLog(string message, string category = SessionLoggerCategories.General, SessionLoggerType type = SessionLoggerType.Info, List<(string name, string value)> parameters = null);
        string GetAllLogsAsString();
    }
}
