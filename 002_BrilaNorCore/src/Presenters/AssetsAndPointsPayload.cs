/*
 * Stores a floc ID and route ID pair, which AssetAndPointsPresenter reads through
 * IAssetsAndPointsPayload when it is constructed.
 */
namespace BrilaNor.Core.Presenters;

public class AssetsAndPointsPayload : IAssetsAndPointsPayload
{
    public string FlocId { get; private set; }
    public string RouteId { get; private set; }

    public void Populate(string flocId, string routeId)
    {
        FlocId = flocId;
        RouteId = routeId;
    }
}
