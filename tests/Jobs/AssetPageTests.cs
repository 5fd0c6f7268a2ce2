using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J11: the asset page shows that data can be collected, and its switch opens the compliance menu.
public class AssetPageTests
{
    [Fact]
    public async Task AssetWithoutComplianceCanCollectAndTheSwitchOffersCompliance()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        var points = app.Get<IPointsPagePayload>();
        points.Populate(TestData.FlocId, TestData.RouteId);
        points.GoToAsset(TestData.AssetId);
        var (view, screen) = FakeView.Create<IAssetView>();
        var presenter = new AssetPresenter(view);
        presenter.Resume();

        await presenter.InitView();

        Assert.True(screen.Last<bool>(nameof(IAssetView.SetCanCollectData)));
        Assert.Single(screen.Of(nameof(IAssetView.HideComplianceDescription)));
        Assert.True(screen.Last<bool>(nameof(IAssetView.SetUserInteractionEnabled)));

        List<XString> options = null;
        presenter.OnCanCollectDataChanged(false, (o, pick) => { options = o; pick(1); });
        await Until(() => screen.Of(nameof(IAssetView.BeginSetCompliance)).Any());
        Assert.Equal(new[] { TK.Compliance.ComplianceNotMonitored.Key, TK.Compliance.ComplianceOutOfService.Key }, options.Select(o => o.Key));
        var compliance = app.Get<ISetCompliancePayload>();
        Assert.Equal((ComplianceCategory.OUT_OF_SERVICE, "Pump 1", TestData.RouteId, TestData.AssetId),
            (compliance.Category, compliance.Title, compliance.RouteId.Id, Assert.Single(compliance.AssetIds)));
    }
}
