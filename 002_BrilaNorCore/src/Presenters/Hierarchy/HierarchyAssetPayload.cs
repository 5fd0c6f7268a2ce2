/*
 * Holds an asset identifier that Populate sets and AssetId exposes read-only.
 */
namespace BrilaNor.Core.Presenters.Hierarchy
{
    public class HierarchyAssetPayload : IHierarchyAssetPayload
    {
        private string assetId { get; set; }

        public string AssetId => assetId;

        public void Populate(string assetId)
        {
            this.assetId = assetId;
        }
    }
}
