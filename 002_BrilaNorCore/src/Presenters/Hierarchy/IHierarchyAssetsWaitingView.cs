/*
 * A waiting screen in the hierarchy that shows a localized description text.
 */
namespace BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;

public interface IHierarchyAssetsWaitingView
{
    void SetDescriptionText(XString text);
}
