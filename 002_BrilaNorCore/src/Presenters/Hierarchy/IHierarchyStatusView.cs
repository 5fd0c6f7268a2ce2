/*
 * Contract through which a presenter shows an asset's name and its ad hoc route statuses, or an
 * empty-state message instead.
 */
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy;

public interface IHierarchyStatusView
{
	void SetAssetName(string assetName);
	void SetRouteStatuses(List<AdHocRouteStatus> statuses);
	void ShowEmptyState(XString title, XString label);
	void HideEmptyState();
}
