/*
 * Carries the asset and route ids that EditAssetPresenter reads when it is constructed.
 */
namespace BrilaNor.Core.Presenters
{
    public class EditAssetPayload
    {
        public string AssetId{ get; private set; }
        public string RouteId { get; private set; }

        public void PopulateRoute(string assetId, string routeId)
        {
            AssetId = assetId;
            RouteId = routeId;
        }
    }
}
