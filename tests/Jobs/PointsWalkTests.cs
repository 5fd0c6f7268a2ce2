using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J12: walk the asset and its points with next and previous, then done.
public class PointsWalkTests
{
    [Fact]
    public async Task NextAndPreviousStepThroughTheAssetAndItsPointsAndFillThePointPayloads()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        var payload = app.Get<IPointsPagePayload>();
        payload.Populate(TestData.FlocId, TestData.RouteId);
        payload.GoToPoint(null, TestData.AssetId);
        var (view, screen) = FakeView.Create<INodesView>();
        var presenter = new PointsPresenter(view);

        await presenter.InitView();
        Assert.Equal(4, screen.Last<List<MegaNode>>(nameof(INodesView.SetNodes)).Count);
        Assert.Equal("Pump station", screen.Last<string>(nameof(INodesView.SetTitle)));
        presenter.NextPointTapped();
        presenter.NextPointTapped();
        presenter.NextPointTapped();
        presenter.PreviousPointTapped();

        var shown = screen.Of(nameof(INodesView.SetNode)).Select(a => ((MegaNode)a[0]).Node.Name);
        Assert.Equal(new[] { "Pump 1", "Bearing temperature", "Belt condition", "Findings", "Belt condition" }, shown);
        Assert.Equal((true, false), (screen.Of(nameof(INodesView.SetPreviousButtonHidden))[0][0], screen.Last<bool>(nameof(INodesView.SetPreviousButtonHidden))));
        Assert.Equal(TestData.SingleChoicePointId, app.Get<IPointSingleChoicePayload>().MultiNode.Node.Id);
        Assert.Null(app.Get<IPointMultipleChoisePayload>().MultiNode);
        Assert.Equal(TestData.SingleChoicePointId, payload.PointId);

        presenter.DoneTapped();
        await Until(() => screen.Of(nameof(INodesView.Close)).Any());
        Assert.Null(payload.RouteId);
        presenter.DisposeSubs();
    }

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
