/*
 * Uploads queued log rows from the local repository to the logging API on a long-running
 * background task, one row per cycle. Start launches the loop once. Each cycle waits, skips if the
 * device is offline or the active user's refresh token has expired, then handles the row Peek
 * returns. That row is pinged for, posted, and deleted only after the post completes. Errors in a
 * cycle are swallowed so the loop keeps going.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.Api.Logging;
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;


namespace BrilaNor.Core.Utils.Logging
{
    public class LogSynchronizer
    {
        /// <summary>
        /// 15 * 1000 ms is a 15-second wait per cycle, so at most four rows go out per minute.
        /// </summary>
        private const int DELAY_MS = 15 * 1000;
        private Task workerTask;
        private CancellationTokenSource workerTaskCancellationSource;
        private bool isRunning = false;

        private readonly IBraretoLoggingApi loggingApi;
        private readonly INetwork network;
        private readonly IPlatformInfo platformInfo;
        private readonly ISessionUserService sessionUserService;
        private readonly IDbLogRepository logRepository;
        private readonly IPingApi pingApi;

        public LogSynchronizer(IBraretoLoggingApi loggingApi,
            INetwork network,
            IPlatformInfo platformInfo,
            ISessionUserService sessionUserService,
            IDbLogRepository logRepository,
            IPingApi pingApi)
        {
            this.loggingApi = loggingApi;
            this.network = network;
            this.platformInfo = platformInfo;
            this.sessionUserService = sessionUserService;
            this.logRepository = logRepository;
            this.pingApi = pingApi;
        }

        public void Start()
        {
            if (isRunning) return;
            try
            {
                // Set before the worker starts: its loop ends as soon as it sees false.
                isRunning = true;
                workerTaskCancellationSource = new CancellationTokenSource();
                CancellationToken token = workerTaskCancellationSource.Token;
                // LongRunning asks the scheduler for a dedicated thread instead of a pool thread.
                workerTask = Task.Factory.StartNew(
                    ProcessLogMessages, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (Exception) { isRunning = false; }
        }

        private async Task ProcessLogMessages()
        {
            try
            {
                while (isRunning)
                {
                    try
                    {
                        // The wait comes first, so the first upload happens about 15 seconds after
                        // Start.
                        await Task.Delay(DELAY_MS);
                    }
                    catch (Exception) { }

                    if (network.IsConnected)
                    {
                        try
                        {
                            // With an expired refresh token the cycle ends and the row stays
                            // queued; if this check throws, the upload is still attempted.
                            bool userRefreshTokenExpired = await sessionUserService.HasActiveUserRefreshTokenExpired();
                            if (userRefreshTokenExpired) continue;
                        }
                        catch (Exception) { }

                        try
                        {
                            await ProcessNextMessage();
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The row is removed only when Peek returned one, the ping succeeded and PostLog completed
        /// without throwing. Any earlier exit or exception leaves it for the next cycle. If Delete
        /// fails after a successful post, the same entry is sent again.
        /// </summary>
        private async Task ProcessNextMessage()
        {
            DbLog message = logRepository.Peek();
            if (message == null) return;

            bool pingSuccess = await pingApi.Ping();
            if (!pingSuccess) return;

            LogMessage logMessage = Json.Deserialize<LogMessage>(message.LogMessageJson);
            LogMessageRequest request = CreateLogMessageRequest(logMessage);
            await loggingApi.PostLog(request);

            logRepository.Delete(message);
        }

        /// <summary>
        /// Returns the request even when some platform properties could not be read, so the request
        /// may be partial.
        /// </summary>
        private LogMessageRequest CreateLogMessageRequest(LogMessage message)
        {
            LogMessageRequest request = new LogMessageRequest();
            try
            {
                // If one of these throws, the device fields after it in this block stay unset;
                // Platform is filled separately below.
                request.Device.Id = string.Empty;
                request.Device.Model = platformInfo.Model;
                request.Device.Manufacturer = platformInfo.Manufacturer;
                request.Device.DeviceName = platformInfo.DeviceName;
                request.Device.PlatformVersion = platformInfo.PlatformVersion.ToString();
                request.Device.AppVersion = platformInfo.AppVersion;
                request.Device.AppBuild = platformInfo.AppBuild;
            }
            catch (Exception) { }
            try { request.Device.Platform = platformInfo.PlatformOS.ToString(); }
            catch (Exception) { request.Device.Platform = string.Empty; }

            request.SessionId = ILogger.AppSessionId;
            request.Source = message.LoggerName ?? string.Empty;

            DateTime dateTime = message.DateTime;
            // MinValue or MaxValue is treated as having no usable time and is replaced with the
            // current UTC time.
            if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
            {
                dateTime = DateTime.UtcNow;
            }

            // The implicit conversion uses the DateTime's Kind: UTC values get offset zero and
            // others get the local offset, which sets the Unix milliseconds.
            DateTimeOffset dateTimeOffset = dateTime;
            try
            {
                request.Message = message.Message ?? string.Empty;
                request.Timestamp = dateTimeOffset.ToUnixTimeMilliseconds();
                request.LogLevel = Enum.GetName(typeof(LogLevel), message.LogLevel);

                ICollection<LogParameter> parameters = message.Parameters?.Values;
                if (parameters != null)
                {
                    foreach (LogParameter parameter in parameters)
                    {
                        // Unnamed parameters are dropped, and null values are sent as empty
                        // strings.
                        if (parameter.Name.IsNullOrEmpty()) continue;

                        request.Params.Add(new LogParam()
                        {
                            Name = parameter.Name,
                            Value = parameter.Value?.ToString() ?? string.Empty
                        });
                    }
                }


            }
            catch (Exception) { }


            return request;
        }

    }
}
