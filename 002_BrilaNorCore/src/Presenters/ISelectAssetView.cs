/*
 * Shows asset groups to pick from and closes the modal view.
 */
namespace BrilaNor.Core.Presenters;
using System.Collections.Generic;

public interface ISelectAssetView
{
    void SetAssetGroups(List<AssetGroup> assetGroups);
    void DismissModalView();
}
