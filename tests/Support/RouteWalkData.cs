using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;

namespace BrilaNor.Tests.Support;

/// <summary>
/// Helpers for the route-walk job tests (locations, assets, points, compliance).
/// </summary>
public static class RouteWalkData
{
    /// <summary>
    /// Opens the points page on a point as the assets-and-points screen does; the page fills the
    /// point's payload for the point screen.
    /// </summary>
    public static async Task<PointsPresenter> OpenPoint(TestApp app, string flocId, string routeId, string assetId, string pointId)
    {
        var payload = app.Get<IPointsPagePayload>();
        payload.Populate(flocId, routeId);
        payload.GoToPoint(pointId, assetId);
        var points = new PointsPresenter(FakeView.Create<INodesView>().View);
        await points.InitView();
        return points;
    }
}
