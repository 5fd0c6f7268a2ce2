/*
 * Merges the route downloader's and the upload manager's activity into one InProgress flag. The
 * flag is recomputed whenever either raises a start or finish event, and changes are reported
 * through OnStateChanged.
 */
using System;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;

namespace BrilaNor.Core.Services
{
    public class RoutesUploadDownloadState
    {
        private readonly IRoutesSyncService downloader;
        private readonly IUploadManager uploader;

        public bool InProgress { get; private set; }

        public Action<bool> OnStateChanged { get; set; }

        public RoutesUploadDownloadState(IRoutesSyncService downloader, IUploadManager uploader)
        {
            this.downloader = downloader;
            downloader.OnDownloadStarted += Refresh;
            downloader.OnDownloadFinished += Refresh;

            this.uploader = uploader;
            uploader.OnUploadStarted += Refresh;
            uploader.OnUploadFinished += Refresh;

            // The initial Refresh runs before any OnStateChanged can be assigned, so a sync
            // already running sets InProgress without a notification.
            Refresh();
        }

        private void Refresh()
        {
            // The lock serializes events from both sources; the callback runs inside it and fires
            // only on a real change.
            lock (this)
            {
                var inProgress = downloader.IsDownloading || uploader.InProgress;

                if (InProgress != inProgress)
                {
                    InProgress = inProgress;
                    OnStateChanged?.Invoke(InProgress);
                }
            }
        }
    }
}
