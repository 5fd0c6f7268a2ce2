/*
 * Drives a view's route-download button from two sources: progress messages passed to
 * HandleProgress, and upload start and finish events from the upload manager. Both feed the view's
 * text, progress and button-state callbacks. SyncUI rebuilds the whole button from the sync
 * service's flags, while HandleProgress applies single updates. A finished download is shown for a
 * fixed time by a two-stage timer, and GetCurrentText reads whether that timer is running. Sync
 * errors become one title and a list of messages for an alert. ConnectListeners and
 * DisconnectListeners work as a pair, because while subscribed the manager's events hold a
 * reference to this presenter and keep calling SyncUI.
 */
using System.Timers;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using Timer = System.Timers.Timer;

namespace BrilaNor.Core.Presenters
{
    public class DownloadRoutesPresenter
    {
        private readonly IDownloadRoutesView view;
        /// <summary>
        /// Non-null and enabled only during the one-second window after a completed download, which
        /// makes GetCurrentText return the completed text instead of the idle one.
        /// </summary>
        private Timer completedTimer;
        private readonly IRoutesSyncService routesSyncService;
        private readonly IUploadManager uploadManager;

        public DownloadRoutesPresenter(IDownloadRoutesView view)
        {
            this.view = view;
            routesSyncService = CoreIocContainer.Resolve<IRoutesSyncService>();
            uploadManager = CoreIocContainer.Resolve<IUploadManager>();
        }

        public void ConnectListeners()
        {
            uploadManager.OnUploadStarted += SyncUI;
            uploadManager.OnUploadFinished += SyncUI;
        }

        public void DisconnectListeners()
        {
            uploadManager.OnUploadStarted -= SyncUI;
            uploadManager.OnUploadFinished -= SyncUI;
        }

        private XString GetCurrentText()
        {
            // Because ?? binds tighter than ?:, the last part reads (completedTimer?.Enabled ??
            // false) ? completed : idle. An active download takes priority over the completed
            // window, and a null timer counts as not enabled.
            return routesSyncService.IsDownloading ? (routesSyncService.IsCheckingStep ? TK.Routes.Checking : TK.Routes.Downloading) : (completedTimer?.Enabled ?? false ? TK.Routes.DownloadCompleted : TK.Routes.Download);
        }

        public void SyncUI()
        {
            // While an upload runs, only the button state changes to disabled. Text and progress
            // keep their last values until the next upload event calls SyncUI again.
            if (uploadManager.InProgress)
            {
                view.OnDownloadStateUpdated(SyncButtonState.SyncButtonStateDisabled);
            }
            else
            {
                view.OnDownloadTextUpdated(GetCurrentText());
                view.OnDownloadProgressUpdated(routesSyncService.CurrentStepDisplay, false);
                view.OnDownloadStateUpdated(routesSyncService.IsDownloading ? SyncButtonState.SyncButtonStateInProgress : SyncButtonState.SyncButtonStateInitial);
            }
        }

        public void HandleSyncErrors(IEnumerable<SyncErrorType> syncErrorTypes)
        {
            // The error code and the flags from SyncErrorUtils choose both the alert title and its
            // messages.
            int errorCode = SyncErrorUtils.GetSyncErrorCode(syncErrorTypes, out bool onlySoftErrors, out bool filesFailed, out bool assetImagesFailed, out bool unstableInternetConnection, out bool requestTimedOut);
            view.ShowAlertDialogIfViewIsVisible(GetSyncErrorTitle(onlySoftErrors, filesFailed, assetImagesFailed), GetSyncErrorMessages(errorCode, onlySoftErrors, filesFailed, assetImagesFailed, unstableInternetConnection, requestTimedOut).ToArray());
        }

        /// <summary>
        /// A specific title is used only when every error is soft. Soft errors with neither file
        /// nor asset-image failures, and any hard error, fall back to the generic title.
        /// </summary>
        private XString GetSyncErrorTitle(bool onlySoftErrors, bool filesFailed, bool assetImagesFailed)
        {
            if (onlySoftErrors)
            {
                if (assetImagesFailed && filesFailed)
                {
                    return TK.Routes.RouteDownloadErrorTitleAssetImagesAndFiles;
                }
                if (assetImagesFailed)
                {
                    return TK.Routes.RouteDownloadErrorTitleAssetImages;
                }
                if (filesFailed)
                {
                    return TK.Routes.RouteDownloadErrorTitleFiles;
                }
            }
            return TK.Routes.RouteDownloadErrorTitle;
        }

        /// <summary>
        /// Yields one primary message, then the optional extras in a fixed order. For example, a
        /// hard error with a timed-out request gives the code-based message and then the timed-out
        /// message. Soft errors where neither files nor asset images failed yield no primary
        /// message at all.
        /// </summary>
        private IEnumerable<XString> GetSyncErrorMessages(int errorCode, bool onlySoftErrors, bool filesFailed, bool assetImagesFailed, bool unstableInternetConnection, bool requestTimedOut)
        {
            if (onlySoftErrors)
            {
                if (filesFailed && assetImagesFailed)
                {
                    yield return TK.Routes.RouteDownloadErrorMessageAssetImagesAndFiles;
                }
                else if (filesFailed)
                {
                    yield return TK.Routes.RouteDownloadErrorMessageFiles;
                }
                else if (assetImagesFailed)
                {
                    yield return TK.Routes.RouteDownloadErrorMessageAssetImages;
                }
            }
            else
            {
                yield return TK.Routes.RouteDownloadErrorMessage(errorCode);
            }
            if (unstableInternetConnection)
            {
                yield return TK.InternetConnectionUnstable;
            }
            if (requestTimedOut)
            {
                yield return TK.Routes.RouteDownloadErrorMessageTimedOut;
            }
            yield break;
        }

        public void HandleProgress(DownloadProgressMessageItem message)
        {
            switch (message.Operation)
            {
                case DownloadProgressOperations.StartDownload:
                    SyncUI();
                    return;
                // Passing false sets the progress directly; the AnimateTo case passes true to
                // animate instead.
                case DownloadProgressOperations.SetProgress:
                    view.OnDownloadProgressUpdated(message.Value, false);
                    return;
                case DownloadProgressOperations.AnimateTo:
                    view.OnDownloadProgressUpdated(message.Value, true);
                    return;
                case DownloadProgressOperations.CompleteDownload:
                    StartCompletedTimer();
                    return;
                case DownloadProgressOperations.UpdateText:
                    view.OnDownloadTextUpdated(message.StringValue);
                    return;
                // Operations not listed here are ignored.
                default:
                    return;
            }
        }

        /// <summary>
        /// The first timer waits CircularProgressCore.AnimationDuration before switching the view
        /// to completed. It stops itself on its first tick because AutoReset is left at its default
        /// of true. Elapsed runs on a thread-pool thread, so view calls are posted to the main
        /// thread.
        /// </summary>
        private void StartCompletedTimer()
        {
            Timer timer = new()
            {
                Interval = CircularProgressCore.AnimationDuration
            };
            timer.Elapsed += delegate (object s, ElapsedEventArgs e)
            {
                timer.Stop();
                MainThread.BeginInvokeOnMainThread(delegate
                {
                    view.OnDownloadTextUpdated(TK.Routes.DownloadCompleted);
                    view.OnDownloadStateUpdated(SyncButtonState.SyncButtonStateCompleted);
                });
                // Disposing any earlier window timer makes a repeated completion restart the
                // one-second window rather than run two windows.
                completedTimer?.Dispose();
                completedTimer = new Timer
                {
                    AutoReset = false,
                    Interval = 1000.0
                };
                completedTimer.Elapsed += delegate (object s2, ElapsedEventArgs a)
                {
                    MainThread.BeginInvokeOnMainThread(delegate
                    {
                        // Clearing the field ends the completed window, so the SyncUI call that
                        // follows shows the idle or in-progress text again.
                        completedTimer?.Dispose();
                        completedTimer = null;
                        SyncUI();
                    });
                };
                completedTimer.Start();
            };
            timer.Start();
        }
    }
}
