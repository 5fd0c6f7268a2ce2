using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J21: offline, a scanned QR code is linked to the asset locally and the button turns to Unlink;
// online, unlink and link reach the server's asset, and a route's asset is found by its code.
public class EditAssetTests
{
    /// <summary>The route's functional location list, from which a scanned code opens the asset.</summary>
    private class FlocsView : IFunctionalLocationsView
    {
        public int Scans, Opened;
        public List<XString> Errors = new();
        public bool IsCameraAvailable() => true;
        public void ShowNoCameraAvailableAlert() { }
        public void OnShowPermissionDeniedAlert(XString title, XString message) { }
        public Task OnShowRationaleForPermissionRequest(XString rationale) => Task.CompletedTask;
        public void OnFunctionalLocationsUpdated(List<FunctionalLocationViewModel> vms) { }
        public void OnUpdateFunctionalLocation(FunctionalLocationViewModel vm) { }
        public void BeginScanningQRCode() => Scans++;
        public void NavigateToAsset() => Opened++;
        public void OnNavigateBack() { }
        public void OnNavigateToFunctionalLocation() { }
        public Task<bool> OnDisplayCancellableAlert(XString title, XString message, XString action) => Task.FromResult(false);
        public void OnDisplayError(XString title, XString message) => Errors.Add(title);
        public void OnSetSyncButtonVisible(bool visible) { }
        public void SetAutomationIds(string uploadButtonId, string moreButtonId, string functionalLocationListId) { }
        public void DidForceComplete(string routeId) { }
    }

    private static async Task<(FLSelectionListPresenter, FlocsView)> OpenRoute(string routeId)
    {
        var view = new FlocsView();
        var presenter = new FLSelectionListPresenter(view, routeId, "Pump P-101 round");
        presenter.InitView();
        await presenter.LoadFunctionalLocations();
        return (presenter, view);
    }

    private class View : IEditAssetView
    {
        public string AssetName;
        public List<LinkAction> Actions = new();
        public List<XString> Messages = new();
        public int Scans;
        public bool IsCameraAvailable() => true;
        public void ShowNoCameraAvailableAlert() { }
        public void OnShowPermissionDeniedAlert(XString title, XString message) { }
        public Task OnShowRationaleForPermissionRequest(XString rationale) => Task.CompletedTask;
        public void SetAssetName(string assetName) => AssetName = assetName;
        public void SetLinkAction(LinkAction linkAction) { lock (Actions) Actions.Add(linkAction); }
        public void BeginScanningQR() => Scans++;
        public void ShowMessage(XString title, XString message) => Messages.Add(message);
    }

    /// <summary>The QR scanner screen reads a code and hands it to the waiting session.</summary>
    private static FakeView Scan(string code)
    {
        var (view, scanner) = FakeView.Create<IQRScannerView>();
        new QRScannerPresenter(view).ScanFinished(code);
        return scanner;
    }

    [Fact]
    public async Task OnlineUnlinkAndLinkReachTheServerAndTheScannedCodeFindsTheAsset()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignInAndDownload(app);
        var pumpId = Seed.Asset1;
        var pump = app.Backend.Data.Hierarchy.Single(n => n.Id == pumpId);

        // The downloaded code (QR-P101) finds the pump on the route's location list.
        var (flocs, flocsView) = await OpenRoute("r-1");
        flocs.ScanAssetQRCodeTapped();
        await Until(() => flocsView.Scans == 1);
        Scan("QR-P101");
        await Until(() => flocsView.Opened == 1);
        Assert.Equal(pumpId, app.Get<IPointsPagePayload>().AssetId);

        // Unlink, then link a new code: each goes to the server's asset at once.
        app.Get<EditAssetPayload>().PopulateRoute(pumpId, "r-1");
        var view = new View();
        var presenter = new EditAssetPresenter(view);
        await presenter.InitView();
        await Until(() => view.Actions.Count == 1);
        Assert.Equal(LinkAction.Unlink, view.Actions[0]);
        presenter.Unlink();
        await Until(() => view.Actions.Count == 2);
        Assert.Equal(LinkAction.Link, view.Actions[1]);
        Assert.Null(pump.Metadata.Single(m => m.Key == "customNodeId").Value);
        presenter.Link();
        await Until(() => view.Scans == 1);
        Scan("PUMP-0001");
        await Until(() => view.Actions.Count == 3);
        Assert.Equal(LinkAction.Unlink, view.Actions[2]);
        Assert.Equal("PUMP-0001", pump.Metadata.Single(m => m.Key == "customNodeId").Value);
        Assert.Equal(new[] { (pumpId, (string)null, true), (pumpId, "PUMP-0001", true) },
            app.Backend.Store.QRCodes.Select(q => (q.AssetId, q.QRCode, q.DidUpdate)));
        Assert.Empty(await app.Get<ISQLiteCustomNodeIdRepository>().GetLocalChanges());
        Assert.Empty(view.Messages);

        // The old code finds nothing now; the new one finds the pump.
        flocs.ScanAssetQRCodeTapped();
        Scan("QR-P101");
        await Until(() => flocsView.Errors.Count == 1);
        Assert.Equal(TK.FunctionalLocations.AssetNotFound.Key, flocsView.Errors[0].Key);
        flocs.ScanAssetQRCodeTapped();
        Scan("PUMP-0001");
        await Until(() => flocsView.Opened == 2);
    }

    [Fact]
    public async Task CodeOnTwoAssetsOfTheRouteIsPickedFromTheList()
    {
        var app = await TestApp.StartWithBackendAsync();
        // The fan, under another location, carries the pump's code and is added to the pump round.
        var data = app.Backend.Data;
        data.Hierarchy.Single(n => n.Id == Seed.Asset2).Metadata = data.Hierarchy.Single(n => n.Id == Seed.Asset1).Metadata.ToList();
        data.Templates.Single(t => t.Id == "t-1").PointOrder.Add(new GraphQLPointOrder { Id = Seed.PtCurrent });
        await SyncSteps.SignInAndDownload(app);

        var (flocs, flocsView) = await OpenRoute("r-1");
        flocs.ScanAssetQRCodeTapped();
        var scanner = Scan("QR-P101");
        await Until(() => scanner.Of(nameof(IQRScannerView.OnShowSelectableAssets)).Count == 1);
        var (pickView, pick) = FakeView.Create<ISelectAssetView>();
        var select = new SelectAssetPresenter(pickView);
        select.InitView();
        var groups = pick.Last<List<AssetGroup>>(nameof(ISelectAssetView.SetAssetGroups));
        Assert.Equal(new[] { ("Pulp preparation", "Refiner pump P-101"), ("Drying section", "Dryer fan F-201") },
            groups.OrderBy(g => g.ParentFlocName == "Drying section").Select(g => (g.ParentFlocName, Assert.Single(g.Assets).Name)));
        select.AssetSelected(groups.Single(g => g.ParentFlocName == "Drying section").Assets[0]);
        Assert.Single(pick.Of(nameof(ISelectAssetView.DismissModalView)));
        Assert.Equal(1, flocsView.Opened);
        Assert.Equal(Seed.Asset2, app.Get<IPointsPagePayload>().AssetId);
    }

    [Fact]
    public async Task ScannedCodeIsLinkedOfflineAndTheButtonTurnsToUnlink()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        app.Get<EditAssetPayload>().PopulateRoute(TestData.AssetId, TestData.RouteId);
        Connectivity.NetworkAccess = NetworkAccess.None;
        try
        {
            var view = new View();
            var presenter = new EditAssetPresenter(view);
            await presenter.InitView();
            await Until(() => view.Actions.Count == 1);
            Assert.Equal("Pump 1", view.AssetName);
            Assert.Equal(LinkAction.Link, view.Actions[0]);

            // A code with ',' or '=' is refused.
            presenter.Link();
            await Until(() => view.Scans == 1);
            Scan("id=7,x");
            await Until(() => view.Messages.Count == 1);
            Assert.Equal(TK.FunctionalLocations.QRCodeNotSupported.Key, view.Messages[0].Key);

            presenter.Link();
            await Until(() => view.Scans == 2);
            Scan("PUMP-0001");
            await Until(() => view.Actions.Count == 2);
            Assert.Equal(LinkAction.Unlink, view.Actions[1]);
            var stored = Assert.Single(await app.Get<ISQLiteCustomNodeIdRepository>().GetLocalChanges());
            Assert.Equal((TestData.AssetId, "PUMP-0001"), (stored.NodeId, stored.CustomNodeId));
            Assert.Single(view.Messages);
        }
        finally
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        }
    }
}
