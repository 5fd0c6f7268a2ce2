/*
 * Shows the selectable asset groups of the current find-asset session and hands the chosen asset
 * back to that session.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters;

public class AssetGroup
{
    public List<INode> Assets { get; set; }
    public string ParentFlocName { get; set; }
}

public class SelectAssetPresenter
{
    private readonly ISelectAssetView view;
    private readonly FindAssetSession session;

    public SelectAssetPresenter(ISelectAssetView view)
    {
        // If the current session is not a FindAssetSession, this is null and both methods leave
        // the session untouched.
        session = CoreIocContainer.Resolve<IScanQRPayload>().CurrentSession as FindAssetSession;
        this.view = view;
    }

    public void InitView()
    {
        var assetGroups = session?.SelectableAssets;
        if (assetGroups != null)
        {
            view.SetAssetGroups(assetGroups);
        }
    }

    public void AssetSelected(INode asset)
    {
        view.DismissModalView();
        session?.SetResult(asset);
    }
}
