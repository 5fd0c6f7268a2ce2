/*
 * Completes every overdue route, appending failures to the shared error list at a given step.
 */
using BrilaNor.Core.Data.Sync.Progress;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync
{
    public interface IOverdueRouteSyncManager : IProgressCounterDelegate
    {
        Task CompleteAllOverdueRoutes(List<SyncErrorObject> syncErrors, int step);
    }
}
