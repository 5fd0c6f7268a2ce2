using BrilaNor.Core.Presenters;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;

namespace BrilaNor.Tests.Jobs;

// J21: offline, a scanned QR code is linked to the asset locally and the button turns to Unlink.
public class EditAssetTests
{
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

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }

    /// <summary>The QR scanner screen reads a code and hands it to the waiting session.</summary>
    private static void Scan(string code) =>
        new QRScannerPresenter(FakeView.Create<IQRScannerView>().View).ScanFinished(code);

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
