// Stand-in for the maker's in-house Foundation SDK, which no package registry serves:
// the logging base that the core's loggers and listeners build on.
namespace Foundation;

public enum LogLevel
{
    DEBUG,
    INFO,
    WARN,
    ERROR
}

public class LogParameter
{
    public LogParameter() { }

    public LogParameter(string name, object value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; set; }

    public object Value { get; set; }
}

public class LogMessage
{
    public LogLevel LogLevel { get; set; }
    public string Message { get; set; }
    public string LoggerName { get; set; }
    public DateTime DateTime { get; set; }
    public Dictionary<string, LogParameter> Parameters { get; set; } = new();
}

public interface ILogListener
{
    void HandleLogMessage(LogMessage message);
}

public interface ILogger
{
    /// <summary>One id for the whole run of the app, sent with every uploaded log.</summary>
    static string AppSessionId { get; } = Guid.NewGuid().ToString();

    ILogger WithParam(string name, object value);
    ILogger WithParams(IEnumerable<(string name, string value)> parameters);
    ILogger WithStackTrace();

    void Debug(string message);
    void Debug(Exception ex, string message);
    void Info(string message);
    void Info(Exception ex, string message);
    void Warn(string message);
    void Warn(Exception ex, string message);
    void Error(string message);
    void Error(Exception ex, string message);
}

/// <summary>
/// Base logger: each WithParam call returns a clone carrying one more parameter; each message is
/// handed to every listener with the logger's parameters and those the subclass adds.
/// </summary>
public abstract class Logger : ILogger
{
    protected List<ILogListener> LogListeners { get; }
    protected Dictionary<string, LogParameter> Parameters { get; } = new();

    protected Logger(List<ILogListener> logListeners)
    {
        LogListeners = logListeners ?? new List<ILogListener>();
    }

    protected abstract ILogger Clone();

    protected virtual void AddParameters(Exception ex, Dictionary<string, LogParameter> parameters) { }

    public void AddParam(string name, object value)
    {
        Parameters[name] = new LogParameter(name, value);
    }

    public ILogger WithParam(string name, object value)
    {
        var clone = Clone();
        (clone as Logger)?.AddParam(name, value);
        return clone;
    }

    public ILogger WithParams(IEnumerable<(string name, string value)> parameters)
    {
        var clone = Clone();
        if (parameters != null && clone is Logger logger)
        {
            foreach (var (name, value) in parameters)
            {
                logger.AddParam(name, value);
            }
        }
        return clone;
    }

    public ILogger WithStackTrace() => WithParam("stackTrace", Environment.StackTrace);

    public void Debug(string message) => Log(LogLevel.DEBUG, null, message);
    public void Debug(Exception ex, string message) => Log(LogLevel.DEBUG, ex, message);
    public void Info(string message) => Log(LogLevel.INFO, null, message);
    public void Info(Exception ex, string message) => Log(LogLevel.INFO, ex, message);
    public void Warn(string message) => Log(LogLevel.WARN, null, message);
    public void Warn(Exception ex, string message) => Log(LogLevel.WARN, ex, message);
    public void Error(string message) => Log(LogLevel.ERROR, null, message);
    public void Error(Exception ex, string message) => Log(LogLevel.ERROR, ex, message);

    private void Log(LogLevel level, Exception ex, string message)
    {
        var parameters = new Dictionary<string, LogParameter>(Parameters);
        if (ex != null)
        {
            parameters.TryAdd("exception.type", new LogParameter("exception.type", ex.GetType().FullName));
            parameters.TryAdd("exception.message", new LogParameter("exception.message", ex.Message));
            parameters.TryAdd("exception.stackTrace", new LogParameter("exception.stackTrace", ex.StackTrace));
        }
        try
        {
            AddParameters(ex, parameters);
        }
        catch (Exception) { }

        var logMessage = new LogMessage
        {
            LogLevel = level,
            Message = message,
            LoggerName = GetType().Name,
            DateTime = DateTime.UtcNow,
            Parameters = parameters
        };
        foreach (var listener in LogListeners)
        {
            try
            {
                listener.HandleLogMessage(logMessage);
            }
            catch (Exception) { }
        }
    }
}
