/*
 * Syncs routes, appending failures to the shared error list, and pushes status text.
 */
using BrilaNor.Core.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync
{
    public interface IRouteSyncManager
    {
        Task SyncRoutes(List<SyncErrorObject> syncErrors);
        Action<XString, bool>? UpdateTextAction { get; set; }
    }
}
