/*
 * Prepares route status uploads as a deferred, possibly null task.
 */
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync.Upload
{
    public interface IRouteStatusUploader
    {
        Task<Func<Task>?> Prepare(int batchSize, int concurrency, Progress progress);
    }
}
