/*
 * Tests the edit-asset and route location presenters through hand-written fake views that count
 * calls and keep titles or messages, waiting with Until because the presenters finish their work
 * after the calls return. Scan stands in for the QR scanner screen by handing a code to a new
 * scanner presenter. Each test first waits until the view under test has been asked to begin
 * scanning, so the code arrives while a scan is awaited. The first test runs against the backend
 * with downloaded data. The second uses local test data with Connectivity.NetworkAccess set to
 * none, which is static and is reset in a finally block.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// Edit asset's paths beside its screen tests (AccountScreenTests: unlink and link online; RouteScreenTests,
// HierarchyScreenTests: a scanned code opens its asset or a pick of two): offline, a scanned code
// is linked locally (a code with ',' or '=' refused); an unknown code finds no asset.
public class EditAssetTests
{
    /// <summary>The route's functional location list, from which a scanned code opens the asset.</summary>
    private class FlocsView : IFunctionalLocationsView
    {
        /// <summary>
        /// Scans counts BeginScanningQRCode calls and is waited on before a code is sent. Opened
        /// counts NavigateToAsset calls, so a code that finds nothing must leave it at 0.
        /// </summary>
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
        /// <summary>
        /// Only the title is kept, and tests compare its Key with the expected error key.
        /// </summary>
        public void OnDisplayError(XString title, XString message) => Errors.Add(title);
        public void OnSetSyncButtonVisible(bool visible) { }
        public void SetAutomationIds(string uploadButtonId, string moreButtonId, string functionalLocationListId) { }
        public void DidForceComplete(string routeId) { }
    }

    /// <summary>
    /// InitView is called first, then the location load is awaited before the presenter and view
    /// are handed back.
    /// </summary>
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
        /// <summary>
        /// Actions is appended under a lock because the test polls its Count while the presenter
        /// may set it from other work.
        /// </summary>
        public void SetLinkAction(LinkAction linkAction) { lock (Actions) Actions.Add(linkAction); }
        public void BeginScanningQR() => Scans++;
        /// <summary>
        /// Only the message is kept, and tests compare its Key.
        /// </summary>
        public void ShowMessage(XString title, XString message) => Messages.Add(message);
    }

    /// <summary>The QR scanner screen reads a code and hands it to the waiting session.</summary>
    private static FakeView Scan(string code)
    {
        // A new scanner presenter is made for each code. The returned FakeView records that
        // screen's calls.
        var (view, scanner) = FakeView.Create<IQRScannerView>();
        new QRScannerPresenter(view).ScanFinished(code);
        return scanner;
    }

    // A code no asset of the route carries finds nothing.
    [Fact]
    public async Task UnknownCodeFindsNoAsset()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignInAndDownload(app);
        var (flocs, flocsView) = await OpenRoute("r-1");
        flocs.ScanAssetQRCodeTapped();
        // Waiting for the first scan request ensures the code below is delivered to a session that
        // is already waiting.
        await Until(() => flocsView.Scans == 1);
        Scan("QR-NONE");
        await Until(() => flocsView.Errors.Count == 1);
        Assert.Equal(TK.FunctionalLocations.AssetNotFound.Key, flocsView.Errors[0].Key);
        // The error is shown and no asset page is opened.
        Assert.Equal(0, flocsView.Opened);
    }

    [Fact]
    public async Task ScannedCodeIsLinkedOfflineAndTheButtonTurnsToUnlink()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        app.Get<EditAssetPayload>().PopulateRoute(TestData.AssetId, TestData.RouteId);
        // Offline, the link is written locally instead of being sent.
        Connectivity.NetworkAccess = NetworkAccess.None;
        try
        {
            var view = new View();
            var presenter = new EditAssetPresenter(view);
            await presenter.InitView();
            // Once the asset is loaded, the first action set is Link, with the asset's name shown.
            await Until(() => view.Actions.Count == 1);
            Assert.Equal("Pump 1", view.AssetName);
            Assert.Equal(LinkAction.Link, view.Actions[0]);

            // A code with ',' or '=' is refused.
            presenter.Link();
            await Until(() => view.Scans == 1);
            // This code holds both ',' and '='. It is refused with QRCodeNotSupported and adds no
            // link action.
            Scan("id=7,x");
            await Until(() => view.Messages.Count == 1);
            Assert.Equal(TK.FunctionalLocations.QRCodeNotSupported.Key, view.Messages[0].Key);

            presenter.Link();
            await Until(() => view.Scans == 2);
            Scan("PUMP-0001");
            await Until(() => view.Actions.Count == 2);
            Assert.Equal(LinkAction.Unlink, view.Actions[1]);
            // Exactly one local change is stored, pairing the asset's node id with the scanned
            // code.
            var stored = Assert.Single(await app.Get<ISQLiteCustomNodeIdRepository>().GetLocalChanges());
            Assert.Equal((TestData.AssetId, "PUMP-0001"), (stored.NodeId, stored.CustomNodeId));
            // The refusal is still the only message, so the successful link shows none.
            Assert.Single(view.Messages);
        }
        finally
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        }
    }
}
