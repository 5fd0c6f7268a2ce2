/*
 * View contract for the routes list with banner support. It updates all routes, deletes or scrolls
 * to one, and confirms deletion. It opens functional locations or rewalk, toggles buttons, tabs,
 * filter and empty states, and shows alerts.
 */
namespace BrilaNor.Core.Presenters;

using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;
/// <summary>
/// The two tabs of the routes list: ongoing and completed.
/// </summary>
public enum SelectedTab
{
    Ongoing,
    Completed,
}
public interface IRoutesView : IBannerView
{
    void OnUpdateAllRoutes(List<RouteViewModel> vms);
    void OnDeleteRoute(RouteViewModel vm);
    /// <summary>
    /// Resolves to the user's answer to deleting a route.
    /// </summary>
    Task<bool> OnDeleteRouteConfirmation(XString title, XString message);
    void OnShowFunctionalLocations(Route route);
    void OnRewalkRoute();
    void OnScrollToRoute(RouteViewModel vm);
    void OnSetDownloadAndUploadButtonsVisible(bool isVisible);
    void OnSetRewalkRouteButtonVisible(bool isVisible);
    void OnUpdateSelectedTab(SelectedTab tab);
    void OnUpdateFilterStatus(bool isEmpty);
    void OnUpdateEmptyState(XString header, XString text);
    void OnShowAlert(XString title, XString message);
    void OnSetUserInteractionEnabled(bool enabled);
    /// <summary>
    /// Takes seven ids, one per control, in the order of its parameters.
    /// </summary>
    void SetAutomationId(string filterButtonId, string emptyViewTextId, string rewalkRouteButtonId, string downloadButtonId, string uploadButtonId, string ongoingTabId, string completedTabId);
}
