/*
 * Defines what a presenter of grouped assets and points can ask its view to do: set the title,
 * replace all groups or one, go back, show continue, and start setting compliance.
 */
namespace BrilaNor.Core.Presenters;

using System.Collections.Generic;
using BrilaNor.Core.Utils;

public interface IAssetAndPointsView
{
    public void OnSetTitle(string title);
    public void OnShowPointsView();
    public void OnGroupsUpdated(List<AssetPointGroup> groups);
    public void OnReplaceGroup(AssetPointGroup group);
    public void OnGoBack();
    public void OnSetContinueButtonVisible(bool visible);
    public void OnBeginSetCompliance();
    public void OnAlertPointUnsupported();
    void SetAutomationIds(string continueButtonId, string listId);
}

public enum AssetListItemType
{
    AssetHeader,
    PointCell,
    ComplianceCell,
}

/// <summary>
/// Each list row reports its kind: asset header, point cell or compliance cell.
/// </summary>
public interface IAssetListItem
{
    AssetListItemType Type { get; }
}
