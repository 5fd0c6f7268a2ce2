/*
 * Extends the base logger so each entry carries session and app context. That context is the
 * selected company, the active user ID and each enabled feature flag. For API response exceptions
 * it also adds the HTTP reason, status code, message and body.
 */
using System;
using System.Collections.Generic;
using Foundation;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Services;


namespace BrilaNor.Core.Utils.Logging
{
    public class DefaultLogger : Logger
    {

        private readonly ISessionUserService sessionUserService;

        public DefaultLogger(List<ILogListener> logListeners, ISessionUserService sessionUserService) : base(logListeners)
        {
            this.sessionUserService = sessionUserService;
        }

        /// <summary>
        /// Copies the listeners, the session service and every current parameter into a new logger,
        /// so the clone starts with the same context.
        /// </summary>
        protected override ILogger Clone()
        {
            var clone = new DefaultLogger(this.LogListeners, sessionUserService);
            foreach (var param in this.Parameters.Values)
            {
                clone.AddParam(param.Name, param.Value);
            }
            return clone;
        }

        /// <summary>
        /// TryAdd keeps any value already stored under the same key, so a parameter set earlier
        /// wins over these defaults.
        /// </summary>
        protected override void AddParameters(Exception ex, Dictionary<string, LogParameter> parameters)
        {
            if (sessionUserService.CurrentlySelectedCompanyId != null)
            {
                parameters.TryAdd("companyId", new LogParameter("companyId", sessionUserService.CurrentlySelectedCompanyId));
            }
            string? userId = sessionUserService?.ActiveUser?.Id;
            if (userId != null)
            {
                parameters.TryAdd("userId", new LogParameter("userId", userId));
            }

            foreach ((string name, bool enabled) in AppFeatureFlags.GetFeatureFlagsForLog())
            {
                if (enabled)
                {
                    // Only enabled flags are added, each as "feature.<name>" with the value
                    // "true"; for example, an enabled flag Sync becomes feature.Sync=true.
                    string key = "feature." + name;
                    parameters.TryAdd(key, new LogParameter(key, "true"));
                }
            }

            if (ex is ApiResponseException apiEx)
            {
                parameters.TryAdd("httpRequest.reason", new LogParameter("httpRequest.reason", apiEx.Reason));
                parameters.TryAdd("httpRequest.statusCode", new LogParameter("httpRequest.statusCode", apiEx.StatusCode.ToString()));
                parameters.TryAdd("httpRequest.message", new LogParameter("httpRequest.message", apiEx.Message));
                parameters.TryAdd("httpRequest.body", new LogParameter("httpRequest.body", apiEx.Body));
            }
        }
    }
}
