/*
 * Connects the view's upload button to the upload manager, with checks run first. The handler asks
 * the sync service for its status. When the app is offline, routes are being fetched, or nothing
 * needs syncing, it shows the matching alert on the main thread and returns false. When syncing is
 * allowed, it checks whether the active user's refresh token has expired before calling
 * StartUpload. ConnectListeners and DisconnectListeners need to be paired, or the handler is
 * subscribed more than once.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using ILogger = Foundation.ILogger;

namespace BrilaNor.Core.Data.Sync.Upload;

public class UploadControl
{
    private readonly IUploadControl view;
    private readonly IRoutesSyncService routesSyncService;
    private readonly IUploadManager uploadManager;

    public UploadControl(IUploadControl view, IUploadManager uploadManager, IRoutesSyncService routesSyncService)
    {
        this.view = view;
        this.uploadManager = uploadManager;
        this.routesSyncService = routesSyncService;
    }

    public void ConnectListeners()
    {
        view.OnUploadClicked += OnUploadClicked;
    }

    public void DisconnectListeners()
    {
        view.OnUploadClicked -= OnUploadClicked;
    }

    /// <summary>
    /// The result tells the view whether an upload started. It is false for every alert and for any
    /// unrecognised status.
    /// </summary>
    private async Task<bool> OnUploadClicked()
    {
        switch (await routesSyncService.GetSyncStatus())
        {
            case SyncServiceSyncStatus.Offline:
                // Alerts are sent to the main thread because, after the await, the handler may
                // continue on another thread.
                await MainThread.InvokeOnMainThreadAsync(view.OnUploadAlertNoInternet);
                return false;
            case SyncServiceSyncStatus.FetchingRoutes:
                await MainThread.InvokeOnMainThreadAsync(view.OnUploadAlertRoutesSyncing);
                return false;
            case SyncServiceSyncStatus.NothingToSync:
                await MainThread.InvokeOnMainThreadAsync(view.OnUploadAlertNothingToSync);
                return false;
            case SyncServiceSyncStatus.OkToSync:
            {
                // The session user service is resolved from the container at click time, not
                // injected through the constructor.
                var hasActiveUserRefreshTokenExpired = await CoreIocContainer
                    .Resolve<ISessionUserService>()
                    .HasActiveUserRefreshTokenExpired();
                if (hasActiveUserRefreshTokenExpired)
                {
                    await MainThread.InvokeOnMainThreadAsync(view.OnUploadAlertNotLoggedIn);
                    return false;
                }

                return uploadManager.StartUpload();
            }
            default:
                return false;
        }
    }
}
