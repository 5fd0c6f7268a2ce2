/*
 * InitView gives the asset image view's image and its close button their automation ids.
 */
namespace BrilaNor.Core.Presenters.AssetImages;

public class AssetImagePresenter(IAssetImageView view)
{
    public void InitView()
    {
        view.SetAutomationIds(
            "AssetImage.image_asset",
            "AssetImage.button_close");
    }
}
