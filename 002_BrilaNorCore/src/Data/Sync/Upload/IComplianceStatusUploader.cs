/*
 * Prepares compliance uploads as a deferred task, or uploads one route's measurements.
 */
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync.Upload
{
    public interface IComplianceStatusUploader
    {
        Task<Func<Task>?> Prepare(int concurrency, Progress progress);
        Task UploadRouteMeasurements(string routeId, int concurrency, Progress? progress = null);
    }
}
