/*
 * Holds the name, description and id of one asset listed by HierarchyAssetsPresenter.
 */
namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class HierarchyAssetViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string AssetId { get; set; }
    }
}
