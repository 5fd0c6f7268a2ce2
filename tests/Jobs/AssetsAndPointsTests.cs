using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J10: the assets and points of a location, with the compliance shortcuts of the more menu.
public class AssetsAndPointsTests
{
    [Fact]
    public async Task LocationShowsItsAssetWithPointCardsAndOpensAPoint()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        app.Get<IAssetsAndPointsPayload>().Populate(TestData.FlocId, TestData.RouteId);
        var (view, screen) = FakeView.Create<IAssetAndPointsView>();
        var presenter = new AssetAndPointsPresenter(view);
        presenter.Resume();
        presenter.InitView();
        await Until(() => screen.Of(nameof(IAssetAndPointsView.SetAutomationIds)).Any());

        var group = Assert.Single(screen.Last<List<AssetPointGroup>>(nameof(IAssetAndPointsView.OnGroupsUpdated)));
        Assert.Equal("Pump 1", group.AssetName);
        Assert.Equal(new[] { "Bearing temperature", "Belt condition", "Findings" }, group.Points.Select(p => p.Name));
        Assert.All(group.Points, p => Assert.Equal((false, AlarmStatus.NO_DATA), (p.IsCollected, p.AlarmStatus)));
        Assert.Equal("Pump station", screen.Last<string>(nameof(IAssetAndPointsView.OnSetTitle)));

        List<XString> options = null;
        presenter.OnMoreButtonTapped((o, pick) => { options = o; pick(0); });
        Assert.Equal(new[] { TK.Compliance.ComplianceNotMonitored.Key, TK.Compliance.ComplianceOutOfService.Key }, options.Select(o => o.Key));
        await Until(() => screen.Of(nameof(IAssetAndPointsView.OnBeginSetCompliance)).Any());
        var compliance = app.Get<ISetCompliancePayload>();
        Assert.Equal((ComplianceCategory.NOT_MONITORED, "Pump station", TestData.RouteId, TestData.AssetId),
            (compliance.Category, compliance.Title, compliance.RouteId.Id, Assert.Single(compliance.AssetIds)));

        presenter.OnNodeSelected(TestData.AssetId, TestData.SingleChoicePointId);
        await Until(() => screen.Of(nameof(IAssetAndPointsView.OnShowPointsView)).Any());
        var points = app.Get<IPointsPagePayload>();
        Assert.Equal((TestData.FlocId, TestData.RouteId, TestData.AssetId, TestData.SingleChoicePointId),
            (points.FlocId, points.RouteId, points.AssetId, points.PointId));
    }
}
