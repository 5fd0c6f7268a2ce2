using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J11: the asset page shows that data can be collected, and its switch offers the compliance
// categories. J19: an asset set out of service from its page is stored as such and shown there.
public class SetComplianceTests
{
    [Fact]
    public async Task OutOfServiceChosenOnTheAssetPageIsStoredAndShownThere()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        var points = app.Get<IPointsPagePayload>();
        points.Populate(TestData.FlocId, TestData.RouteId);
        points.GoToAsset(TestData.AssetId);
        var (assetView, assetScreen) = FakeView.Create<IAssetView>();
        var asset = new AssetPresenter(assetView);
        asset.Resume();
        await asset.InitView();
        Assert.True(assetScreen.Last<bool>(nameof(IAssetView.SetCanCollectData)));
        Assert.Single(assetScreen.Of(nameof(IAssetView.HideComplianceDescription)));
        Assert.True(assetScreen.Last<bool>(nameof(IAssetView.SetUserInteractionEnabled)));
        List<XString> options = null;
        asset.OnCanCollectDataChanged(false, (o, pick) => { options = o; pick(1); });
        await Until(() => assetScreen.Of(nameof(IAssetView.BeginSetCompliance)).Any());
        Assert.Equal(new[] { TK.Compliance.ComplianceNotMonitored.Key, TK.Compliance.ComplianceOutOfService.Key }, options.Select(o => o.Key));

        var (view, screen) = FakeView.Create<ISetComplianceView>();
        var presenter = new SetCompliancePresenter(view);
        presenter.Init();
        Assert.Equal("Pump 1", screen.Last<string>(nameof(ISetComplianceView.SetTitle)));
        Assert.Contains(screen.Last<List<ComplianceStatusViewModel>>(nameof(ISetComplianceView.SetComplianceStatusOptions)), o => o.Id == ComplianceStatus.UNDER_MAINTENANCE);
        presenter.Select(ComplianceStatus.UNDER_MAINTENANCE);
        presenter.Save();
        await Until(() => screen.Of(nameof(ISetComplianceView.Close)).Any());

        Assert.True(await app.Get<IComplianceService>().HasCompliance(TestData.AssetId, TestData.RouteId));
        await Until(() => assetScreen.Of(nameof(IAssetView.SetComplianceDescription)).Any());
        var shown = assetScreen.Of(nameof(IAssetView.SetComplianceDescription)).Last();
        Assert.Equal((TK.Compliance.ComplianceOutOfService.Key, TK.Compliance.ComplianceStatusUnderMaintenance.Key), (((XString)shown[0]).Key, ((XString)shown[1]).Key));
        Assert.False(assetScreen.Last<bool>(nameof(IAssetView.SetCanCollectData)));
    }
}
