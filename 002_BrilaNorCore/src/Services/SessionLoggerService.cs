/*
 * Collects session log lines in memory and renders them as one text, followed by user, platform,
 * build and environment details. Errors and warnings are also forwarded to the injected logger
 * with their parameters attached, while info entries stay in memory only. Nothing in this class
 * removes entries from Contents.
 */
using Foundation;
using BrilaNor.Core.Api;

namespace BrilaNor.Core.Services;

public class SessionLoggerService : ISessionLoggerService
{
    private readonly ISessionUserService sessionUserService;
    private readonly IPlatformInfo platformInfo;
    private readonly ILogger logger;
    private readonly List<string> Contents = [];

    public SessionLoggerService(ISessionUserService sessionUserService, IPlatformInfo platformInfo, ILogger logger)
    {
        this.sessionUserService = sessionUserService;
        this.platformInfo = platformInfo;
        this.logger = logger;
    }

    public void AddToLog(string message, string category = "General", SessionLoggerType type = SessionLoggerType.Info,
        List<(string, string)> parameters = null)
    {
        // Each entry is a bracketed timestamp in the "u" format, then category and type, then the
        // message with no separating space; each parameter follows as its own "key: value" line.
        Contents.Add($"[{DateTimeOffset.UtcNow:u}][{category}][{type}]{message}");

        if (parameters != null)
        {
            foreach ((string key, string value) in parameters)
            {
                Contents.Add($"{key}: {value}");
            }
        }

        if (type is SessionLoggerType.Error or SessionLoggerType.Warning)
        {
            // t is reassigned from each WithParam call, so the final Error or Warn uses a logger
            // carrying every parameter, while the logger field itself is not reassigned.
            ILogger t = logger;
            if (parameters != null)
            {
                foreach ((string key, string value) in parameters)
                {
                    t = t.WithParam(key, value);
                }
            }

            if (type == SessionLoggerType.Error)
            {
                t.Error(message);
            }
            else
            {
                t.Warn(message);
            }
        }
    }

    private string CurrentEnvironment
    {
        get
        {
            // Any stage not listed here maps to "Unknown".
            return Api.SelectedStage.Stage switch
            {
                Stage.Prod => "Production",
                Stage.Sandbox => "Sandbox",
                Stage.Staging => "Staging",
                Stage.Test => "Test",
                _ => "Unknown",
            };
        }
    }
    
    public string GetAllLogsAsString()
    {
        // Works on a copy, so the footer lines are never added to the stored log.
        List<string> linesConcat = [.. Contents];

        if (sessionUserService.ActiveUser != null)
        {
            linesConcat.Add(string.Empty);
            linesConcat.Add($"Sent from user: {sessionUserService.ActiveUser.Id}");
        }
        else
        {
            linesConcat.Add(string.Empty);
            linesConcat.Add($"No active user available");
        }

        linesConcat.Add($"Platform: {platformInfo.PlatformOS}, {platformInfo.Model}");
        linesConcat.Add($"Build: {platformInfo.AppVersion}, {platformInfo.AppBuild}");
        linesConcat.Add($"Environment: {CurrentEnvironment}");
        string returnVal = string.Join(Environment.NewLine, linesConcat);
        return returnVal;
    }

    /// <summary>
    /// True once any line has been added, parameter lines included.
    /// </summary>
    public bool HasData => (Contents.Count > 0);
}
