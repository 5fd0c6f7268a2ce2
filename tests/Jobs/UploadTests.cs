/*
 * Tests the upload against the test backend after signing in and downloading routes. Upload runs
 * the handler the upload view was given through its OnUploadClicked setter and waits until the
 * button reports completed. One test stores a measurement, removes its point from the backend and
 * checks it is reported failed, not posted and deleted locally. The other links two QR codes
 * offline, changes the backend under them and checks how the upload reconciles them.
 */
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;
using static BrilaNor.Tests.Support.SyncSteps;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// The upload's rules beyond its screen test (Screens/RouteJobsScreenTests): a measurement of a point removed
// on the server is dropped with a notice; QR codes linked offline meet a newer code on the server.
public class UploadTests
{
    private static async Task Upload(FakeView screen)
    {
        // The handler is taken from the recorded property setter call: its argument is the Func
        // the view would invoke on tap, and Last takes the most recent assignment.
        Assert.True(await ((Func<Task<bool>>)screen.Of("set_OnUploadClicked").Last()[0])());
        await Until(() => screen.Of(nameof(IUploadView.OnUploadSetUploadButtonState)).Any(a => (SyncButtonState)a[0] == SyncButtonState.SyncButtonStateCompleted));
    }

    [Fact]
    public async Task MeasurementOfAPointRemovedOnTheServerIsDroppedWithANotice()
    {
        var app = await TestApp.StartWithBackendAsync();
        var (_, screen) = await SignInAndDownload(app);
        var measurements = app.Get<IMeasurementService>();
        // The alarm service computes the status, so the measurement is stored with the same inputs
        // the app would use.
        await measurements.SetNumericMeasurement(Seed.PtCurrent, "r-2", 30, "A", await app.Get<IAlarmService>().CalculateAlarmStatus(Seed.PtCurrent, "r-2", 30));
        app.Backend.Data.Hierarchy.RemoveAll(n => n.Id == Seed.PtCurrent);

        await Upload(screen);

        var failed = Assert.Single(screen.Of(nameof(IUploadView.OnUploadMeasurementsFailed)));
        Assert.Equal((TK.Attention.Key, TK.Upload.MeasurementUploadFailedMissingNode.Key), (((XString)failed[0]).Key, ((XString)failed[1]).Key));
        Assert.Empty(app.Backend.Store.Measurements);
        Assert.Null(await measurements.GetLatestMeasurementByPointId<IMeasurement>(Seed.PtCurrent, "r-2"));
    }

    [Fact]
    public async Task OfflineQRLinksMeetTheServerState()
    {
        var app = await TestApp.StartWithBackendAsync();
        var (_, screen) = await SignInAndDownload(app);
        var service = app.Get<ICustomNodeIdService>();
        var repository = app.Get<ISQLiteCustomNodeIdRepository>();
        // While offline, the two links stay on the device as local changes; finally restores the
        // static network state even if a call throws.
        Connectivity.NetworkAccess = NetworkAccess.None;
        try
        {
            await service.SetCustomNodeId(Seed.Asset1, "PUMP-OFFLINE");
            await service.SetCustomNodeId(Seed.Asset2, "FAN-OFFLINE");
        }
        finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }
        // Meanwhile, someone else gave the pump a code on the server, and the fan was removed.
        var pump = app.Backend.Data.Hierarchy.Single(n => n.Id == Seed.Asset1);
        pump.Metadata.RemoveAll(m => m.Key is "customNodeId" or "customNodeIdTimestamp");
        pump.Metadata.Add(new() { Key = "customNodeId", Value = "PUMP-OTHER" });
        // A timestamp one minute ahead makes the server's code newer than the links made offline.
        pump.Metadata.Add(new() { Key = "customNodeIdTimestamp", Value = DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeMilliseconds().ToString() });
        app.Backend.Data.Hierarchy.RemoveAll(n => n.Id == Seed.Asset2);

        await Upload(screen);

        // The server's newer code wins on the device; the removed fan's link is dropped.
        Assert.Equal(("PUMP-OFFLINE", false), app.Backend.Store.QRCodes.Select(q => (q.QRCode, q.DidUpdate)).Single());
        Assert.Equal("PUMP-OTHER", pump.Metadata.Single(m => m.Key == "customNodeId").Value);
        Assert.Equal(new[] { Seed.Asset1 }, await repository.FindNodeIds("PUMP-OTHER"));
        Assert.Empty(await repository.FindNodeIds("PUMP-OFFLINE"));
        Assert.False(await repository.IsLinked(Seed.Asset2));
        // No local changes remain, so a later upload has nothing left to resend.
        Assert.Empty(await repository.GetLocalChanges());
    }
}
