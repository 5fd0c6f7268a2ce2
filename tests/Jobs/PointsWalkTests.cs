using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// The points walk's rule beyond its screen test (Screens/RouteScreenTests): the points of an asset out of service
// are skipped, so next closes the page.
public class PointsWalkTests
{
    [Fact]
    public async Task PointsOfAnAssetOutOfServiceAreSkipped()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        await app.Get<IComplianceService>().SaveCompliance(new List<string> { TestData.AssetId }, ComplianceStatus.NOT_OPERATING, TestData.RouteId);
        var payload = app.Get<IPointsPagePayload>();
        payload.Populate(TestData.FlocId, TestData.RouteId);
        payload.GoToAsset(TestData.AssetId);
        var (view, screen) = FakeView.Create<INodesView>();
        var presenter = new PointsPresenter(view);
        await presenter.InitView();

        Assert.True(screen.Last<bool>(nameof(INodesView.SetNextButtonHidden)));
        presenter.NextPointTapped();
        Assert.Single(screen.Of(nameof(INodesView.SetNode)));
        Assert.Single(screen.Of(nameof(INodesView.Close)));
    }
}
