using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;

namespace BrilaNor.Tests.Support;

/// <summary>
/// Helpers for the route-walk job tests (locations, assets, points, compliance).
/// </summary>
public static class RouteWalkData
{
    /// <summary>Waits for work a presenter starts without returning it (async void, queued saves).</summary>
    public static Task Until(Func<bool> condition, int timeoutMs = 5000) => Until(() => Task.FromResult(condition()), timeoutMs);

    public static async Task Until(Func<Task<bool>> condition, int timeoutMs = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!await condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for the presenter");
            await Task.Delay(10);
        }
    }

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
