/*
 * Prepares custom node id uploads as a deferred task, possibly null.
 */
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync.Upload
{
    public interface ICustomNodeIdUploader
    {
        Task<Func<Task>?> Prepare(Progress p);
    }
}
