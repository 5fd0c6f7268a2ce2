/*
 * Keeps an upload view in step with the upload manager and the route download service. It
 * subscribes to their events and maps their state to button state, status text and progress, and
 * it shows error dialogs. SyncUI is the main refresh, run after downloads start or finish and
 * after the completed state times out. When an upload finishes, a first timer shows the completed
 * state once the progress animation ends, and a second timer restores the normal state via SyncUI
 * one second later. ConnectListeners and DisconnectListeners are meant to be called in pairs.
 */
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Components;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Utils;
using System.Timers;

namespace BrilaNor.Core.Data.Sync.Upload {
    public class UploadPresenter {
        private readonly IUploadView view;
        private readonly IRoutesSyncService routesSyncService;
        private readonly IUploadManager uploadManager;

        private System.Timers.Timer completedTimer;

        /// <summary>
        /// Caches the last unsynced-items query; it is written only on the main thread and lets
        /// SyncEnabledState choose between enabled and disabled.
        /// </summary>
        private bool currentHasUnsyncedItems = false;

        public UploadPresenter(
            IUploadView view,
            IUploadManager uploadManager,
            IRoutesSyncService routesSyncService) {
            this.view = view;
            this.routesSyncService = routesSyncService;
            this.uploadManager = uploadManager;
        }

        public void ConnectListeners() {
            // Using += on the manager's Action properties combines delegates, so connecting twice
            // makes each handler run twice.
            uploadManager.ProgressChanged += OnUploadProgressChanged;
            uploadManager.OnError += OnUploadFinishedWithErrors;
            uploadManager.OnUploadStarted += OnUploadStarted;
            uploadManager.OnUploadFinished += StartCompletedTimer;
            uploadManager.OnMeasurementUploadFailed += OnMeasurementUploadFailed;
            routesSyncService.OnDownloadStarted += SyncUI;
            routesSyncService.OnDownloadFinished += SyncUI;
        }

        public void DisconnectListeners() {
            uploadManager.ProgressChanged -= OnUploadProgressChanged;
            uploadManager.OnError -= OnUploadFinishedWithErrors;
            uploadManager.OnUploadStarted -= OnUploadStarted;
            uploadManager.OnUploadFinished -= StartCompletedTimer;
            uploadManager.OnMeasurementUploadFailed -= OnMeasurementUploadFailed;
            routesSyncService.OnDownloadStarted -= SyncUI;
            routesSyncService.OnDownloadFinished -= SyncUI;
        }

        void UpdateHasUnsyncedItems() {
            // Query the database on a background thread
            // to update the upload button state
            var _ = Task.Run(async () => {
                var unsyncedItems = await routesSyncService.AnyUnsynchronizedItems();
                // The result is stored and applied on the main thread, where the view is updated.
                MainThread.BeginInvokeOnMainThread(() => {
                    currentHasUnsyncedItems = unsyncedItems;
                    SyncEnabledState();
                });
            });
        }

        public void SyncUI() {
            // During a download the button is disabled and nothing else is refreshed.
            if (routesSyncService.IsDownloading) {
                view.OnUploadSetUploadButtonState(SyncButtonState.SyncButtonStateDisabled);
                return;
            }
            // The query is skipped during an upload, because the in-progress state wins in
            // SyncEnabledState regardless of its result.
            if (!uploadManager.InProgress) {
                UpdateHasUnsyncedItems();
            }
            // Progress runs from 0 to 1 and is scaled to a percentage; the false flag differs from
            // the true used for live progress updates.
            view.OnUploadSetProgress(uploadManager.Progress * 100.0, false);
            view.OnUploadSetStatusText(uploadManager.InProgress ? TK.Routes.Uploading : TK.Routes.Upload);
            SyncEnabledState();
        }

        void SyncEnabledState() {
            // The order of precedence is: upload in progress, then unsynced items, then disabled.
            if (uploadManager.InProgress) {
                view.OnUploadSetUploadButtonState(SyncButtonState.SyncButtonStateInProgress);
            } else if (currentHasUnsyncedItems) {
                view.OnUploadSetUploadButtonState(SyncButtonState.SyncButtonStateInitial);
            } else {
                view.OnUploadSetUploadButtonState(SyncButtonState.SyncButtonStateDisabled);
            }
        }

        /// <summary>
        /// Groups failures by error type and shows one dialog per type, awaiting each before the
        /// next. Forbidden leaves the description null, as does any type not listed, so those
        /// groups show nothing.
        /// </summary>
        async void OnMeasurementUploadFailed(List<UploadFailedMeasurement> failedMeasurements) {

            var errorTypeGroup = failedMeasurements.GroupBy(x => x.Error);
            foreach (var group in errorTypeGroup) {
                XString errorTitle = null;
                XString errorDescription = null;

                switch (group.Key) {
                    case MeasurementUploadError.NodeDoesNotExist:
                        errorTitle = TK.Attention;
                        errorDescription = TK.Upload.MeasurementUploadFailedMissingNode;
                        break;
                    case MeasurementUploadError.MissingYUnit:
                    case MeasurementUploadError.InvalidRequest:
                    case MeasurementUploadError.UnknownMeasurementType:
                        errorTitle = TK.Attention;
                        errorDescription = TK.Upload.MeasurementUploadFailedInvalid;
                        break;
                    case MeasurementUploadError.MissingPermission:
                    case MeasurementUploadError.UnknownError:
                        errorTitle = TK.Upload.MeasurementUploadFailedTitle;
                        errorDescription = TK.Upload.MeasurementUploadFailedGeneral;
                        break;
                    case MeasurementUploadError.Forbidden:
                        break;
                }
                if (errorDescription != null) {
                    XString additionalMessage = null;
                    // Adds a short timeout note when any failure in the group has exactly the
                    // message "Gateway Timeout".
                    if(group.Select(x => x.ErrorMessage).Contains("Gateway Timeout")) {
                        additionalMessage = TK.Routes.UploadErrorTimedOutMessageShort;
                    }
                    await view.OnUploadMeasurementsFailed(errorTitle, errorDescription, additionalMessage);
                }
            }
        }

        // MARK: - Private:
        void OnUploadProgressChanged(double progress) {
            // important: this can be called on a secondary thread!
            view.OnUploadSetProgress(progress * 100.0, true);
        }

        void OnUploadFinishedWithErrors(List<SyncErrorObject> errors) {
            XString message;
            // Only one message is shown: a timeout outranks an unstable network, which outranks
            // the generic message.
            if (SyncErrorUtils.HasErrorType(SyncErrorType.RequestTimedOut, errors)) {
                message = TK.Routes.UploadErrorTimedOutMessage2;
            } else if (SyncErrorUtils.HasErrorType(SyncErrorType.UnstableInternetConnection, errors)) {
                message = TK.Routes.UploadErrorUnstableNetworkMessage2;
            } else {
                message = TK.Routes.UploadErrorsEncounteredMessage;
            }
            view.OnUploadShowUploadFinishedWithErrors(TK.Routes.UploadErrorsEncountered, message);
        }

        void OnUploadStarted() {
            view.OnUploadSetProgress(uploadManager.Progress * 100.0, false);
            view.OnUploadSetStatusText(TK.Routes.Uploading);
            view.OnUploadSetUploadButtonState(SyncButtonState.SyncButtonStateInProgress);
        }

        /// <summary>
        /// Runs on OnUploadFinished, which the manager raises even after errors or an early stop at
        /// the ping.
        /// </summary>
        void StartCompletedTimer() {
            // Waits for the progress animation to finish; the timer stops itself on its first
            // tick, so the completed state is shown once.
            var timer = new System.Timers.Timer() { Interval = CircularProgressCore.AnimationDuration };
            timer.Elapsed += (s, e) => {
                timer.Stop();
                MainThread.BeginInvokeOnMainThread(() => {
                    view.OnUploadSetStatusText(TK.Routes.DownloadCompleted);
                    view.OnUploadSetUploadButtonState(SyncButtonState.SyncButtonStateCompleted);
                });

                // Disposes any pending reset timer, so only the latest reset runs.
                completedTimer?.Dispose();
                // With AutoReset off, this timer fires once, 1000 ms after it starts.
                completedTimer = new System.Timers.Timer() {
                    AutoReset = false,
                    Interval = 1000
                };

                completedTimer.Elapsed += (s, a) => {
                    MainThread.BeginInvokeOnMainThread(() => {
                        // Cleared on the main thread before SyncUI brings back the normal text and
                        // button state.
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
