/*
 * View contract for an asset screen: allow collecting, show or hide the compliance category and
 * status, show the image and description, and start setting compliance.
 */
namespace BrilaNor.Core.Presenters;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;

public interface IAssetView
{
    public void SetCanCollectData(bool canCollect);
    /// <summary>
    /// Turns user interaction on or off for the whole view, separate from whether data can be
    /// collected.
    /// </summary>
    public void SetUserInteractionEnabled(bool enabled);
    public void SetComplianceDescription(XString category, XString status);
    public void HideComplianceDescription();
    /// <summary>
    /// Takes the image as raw bytes, so decoding them is up to the view.
    /// </summary>
    public void SetAssetImage(byte[] imageData);
    public void SetAssetDescription(string description);
    public void BeginSetCompliance();
    public void SetAutomationIds(string assetImageId);
}
