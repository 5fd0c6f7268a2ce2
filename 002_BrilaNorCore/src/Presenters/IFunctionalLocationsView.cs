/*
 * View contract for a route's functional locations, with permission and camera checks inherited.
 * It updates the list or one item, scans QR codes, navigates, shows errors and the sync button,
 * and learns of a forced completion by route id.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Utils;

public interface IFunctionalLocationsView : IPermissionView, ICameraAvailabilityCheck
{
    void OnFunctionalLocationsUpdated(List<FunctionalLocationViewModel> vms);
    void OnUpdateFunctionalLocation(FunctionalLocationViewModel vm);
    void BeginScanningQRCode();
    void NavigateToAsset();
    void OnNavigateBack();
    void OnNavigateToFunctionalLocation();
    /// <summary>
    /// Resolves to the user's choice from an alert that can be cancelled.
    /// </summary>
    Task<bool> OnDisplayCancellableAlert(XString title, XString message, XString action);
    void OnDisplayError(XString title, XString message);
    void OnSetSyncButtonVisible(bool visible);
    void SetAutomationIds(string uploadButtonId, string moreButtonId, string functionalLocationListId);
    void DidForceComplete(string routeId);
}
