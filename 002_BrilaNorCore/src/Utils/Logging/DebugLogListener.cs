/*
 * Walks each log message's parameters, skipping the user, company, feature, timing, locale,
 * thread, stack-trace and log-ID entries by name. Any exception, such as a parameter with a null
 * name failing StartsWith, is swallowed, so this listener never throws back into the logger.
 */
using System;
using Foundation;


namespace BrilaNor.Core.Utils.Logging
{
    public class DebugLogListener : ILogListener
    {
        public void HandleLogMessage(LogMessage message)
        {
            try
            {
                if (message.Parameters != null)
                {
                    foreach (LogParameter param in message.Parameters.Values)
                    {
                        if (param.Name == "userId") continue;
                        else if (param.Name == "companyId") continue;
                        else if (param.Name.StartsWith("feature.")) continue;
                        else if (param.Name == "appDuration") continue;
                        else if (param.Name == "locale") continue;
                        else if (param.Name == "managedThreadId") continue;
                        else if (param.Name == "appTime") continue;
                        else if (param.Name == "stackTrace.decorated") continue;
                        else if (param.Name == "log.id") continue;
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
