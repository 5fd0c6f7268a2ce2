/*
 * Declares async version checks and an app download URL lookup, each taking a force flag.
 */
namespace BrilaNor.Core.Services;

public interface IAppVersionService
{
    Task<bool> ShouldShowUpdateAvailableAlert(bool force);
    Task<bool> IsCurrentVersionAboveMinimum(bool force);
    Task<string> GetAppDownloadUrl(bool force);
}
