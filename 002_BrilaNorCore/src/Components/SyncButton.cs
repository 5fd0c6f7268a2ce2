/*
 * States a sync button moves through (initial, in progress, completed, disabled), and whether it
 * downloads or uploads.
 */
namespace BrilaNor.Core.Components
{
    public enum SyncButtonState
    {
        SyncButtonStateInitial,
        SyncButtonStateInProgress,
        SyncButtonStateCompleted,
        SyncButtonStateDisabled,
    }

    public enum SyncButtonType
    {
        SyncButtonTypeDownload,
        SyncButtonTypeUpload,
    }
}
