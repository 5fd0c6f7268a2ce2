namespace BrilaNor.Tests.Support;

/// <summary>
/// Helpers for the route-walk job tests (locations, assets, points, compliance).
/// </summary>
public static class RouteWalkData
{
    /// <summary>Waits for work a presenter starts without returning it (async void, queued saves).</summary>
    public static async Task Until(Func<bool> condition, int timeoutMs = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for the presenter");
            await Task.Delay(10);
        }
    }
}
