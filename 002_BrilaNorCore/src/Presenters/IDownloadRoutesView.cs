/*
 * View contract for downloading routes: it shows status text, progress with optional animation and
 * the sync button state, and an alert meant for when the view is visible.
 */
namespace BrilaNor.Core.Presenters;

using BrilaNor.Core.Components;
using BrilaNor.Core.Utils;

public interface IDownloadRoutesView
{
    void OnDownloadTextUpdated(XString text);
    void OnDownloadProgressUpdated(double progress, bool animated);
    void OnDownloadStateUpdated(SyncButtonState state);
    void ShowAlertDialogIfViewIsVisible(XString title, params XString[] message);
}
