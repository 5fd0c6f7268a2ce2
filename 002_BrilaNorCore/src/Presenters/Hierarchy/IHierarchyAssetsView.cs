/*
 * View contract for the hierarchy's asset list: fill assets, set search text, show or hide an
 * empty state, and open asset details.
 */
namespace BrilaNor.Core.Presenters.Hierarchy;

using System.Collections.Generic;
using BrilaNor.Core.Utils;

public interface IHierarchyAssetsView
{
    void SetAssets(List<HierarchyAssetViewModel> assets);
    void SetSearchText(string searchText);
    /// <summary>
    /// hideSearchBox lets the empty state also hide the search field.
    /// </summary>
    void ShowEmptyState(XString title, XString label, bool hideSearchBox);
    void HideEmptyState();
    void ShowAssetDetails();
    void SetAutomationIds(string emptyStateTextId);
}
