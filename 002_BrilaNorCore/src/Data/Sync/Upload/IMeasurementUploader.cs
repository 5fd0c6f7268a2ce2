using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync.Upload
{
    public interface IMeasurementUploader
    {
        /// <summary>
        /// Null when there is nothing to upload; the returned function runs the upload with the
        /// given concurrency.
        /// </summary>
        Task<Func<Task>?> Prepare(int concurrency, Progress progress, Action<UploadFailedMeasurement> onFailed);

        /// <summary>
        /// Uploads all measurements for the given route
        /// </summary>
        /// <param name="routeId">Route ID to upload</param>
        /// <param name="concurrency">How many measurements to upload simultaneously</param>
        /// <param name="isAdHoc">If this route is ad hoc (user created)</param>
        /// <param name="progress">Progress instance that is updated as requests complete</param>
        /// <param name="onFailed">Callback that is called if any measurement fails to upload</param>
        Task UploadMeasurements(string routeId, int concurrency, bool isAdHoc, Progress progress, Action<UploadFailedMeasurement> onFailed);
    }
}
