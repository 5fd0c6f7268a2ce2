/*
 * Upload trigger: an async click handler returning a bool, plus alerts for not logged in, no
 * internet, routes syncing and nothing to sync.
 */
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Data.Sync.Upload
{
    public interface IUploadControl
    {

        Func<Task<bool>> OnUploadClicked { get; set; }

        void OnUploadAlertNotLoggedIn();

        void OnUploadAlertNoInternet();

        void OnUploadAlertRoutesSyncing();

        void OnUploadAlertNothingToSync();
    }
}
