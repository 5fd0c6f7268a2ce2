/*
 * Lets a presenter assign automation ids to the asset image and its close button.
 */
namespace BrilaNor.Core.Presenters.AssetImages;


public interface IAssetImageView
{
    void SetAutomationIds(string imageViewId, string closeButtonId);
}
