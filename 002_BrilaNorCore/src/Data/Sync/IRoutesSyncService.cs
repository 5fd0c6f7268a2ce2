/*
 * Top-level download service. PerformDownload reports progress items and error types through
 * callbacks and returns the collected errors. Callers can check sync status, whether
 * unsynchronized items exist, whether a download or check step runs, and the step shown, and can
 * hook start and finish.
 */
using BrilaNor.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync
{
    public enum SyncServiceSyncStatus
    {
        OkToSync,
        Offline,
        FetchingRoutes,
        NothingToSync,
    }

    public enum SyncErrorType
    {
        None,
        GQL,
        RouteInstances,
        /// <summary>
        /// Explicit value: 3 and 4 are unused, and later members follow as 6 through 14, so
        /// RequestTimedOut is 14. Inserting a member after this line shifts every later number.
        /// </summary>
        AssetImage = 5,
        AdditionalFile,
        MeasurementUpload,
        ComplianceUpload,
        MetadataUpload,
        RouteUpload,
        CompleteOverdueRoute,
        CustomNodeIdUpload,
        UnstableInternetConnection,
        RequestTimedOut,
    }

    public interface IRoutesSyncService
    {
        bool IsDownloading { get; }

        Task<List<SyncErrorObject>> PerformDownload(Action<DownloadProgressMessageItem> downloadProgressAction, Action<IEnumerable<SyncErrorType>> onErrors);
        Task<SyncServiceSyncStatus> GetSyncStatus();
        Task<bool> AnyUnsynchronizedItems();
        Action? OnDownloadStarted { get; set; }
        Action? OnDownloadFinished { get; set; }
        int CurrentStepDisplay { get; }
        bool IsCheckingStep { get; }
    }
}
