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

// J23: a walked route (numeric, single choice, note, photo, a custom id, a compliance on another
// route) reaches the server through the routes tab's upload button, and is marked synced on the device.
public class UploadTests
{
    [Fact]
    public async Task WalkedRoutesAreUploadedAndMarkedSynced()
    {
        var app = await TestApp.StartWithBackendAsync();
        var (_, screen) = await SignInAndDownload(app);
        var measurements = app.Get<IMeasurementService>();
        var alarms = app.Get<IAlarmService>();

        // r-1: bearing temperature, oil level, a note and a photo on the temperature point, a QR
        // code linked offline; then the route is completed by hand. r-2: its only asset is under
        // maintenance, which completes it.
        await measurements.SetNumericMeasurement(Seed.PtNum, "r-1", 80, "C", await alarms.CalculateAlarmStatus(Seed.PtNum, "r-1", 80));
        await measurements.SaveSingleChoice(Seed.PtSingle, new RouteId("r-1"), "Low", await alarms.GetAlarmStatusByAnswer(Seed.PtSingle, "r-1", "Low"));
        await app.Get<ISQLiteMetadataRepository>().AddOrUpdate(new MetaData("r-1", Seed.PtNum, MetaDataType.Note) { Note = "Gauge glass cracked" });
        var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
        Assert.True(await app.Get<IMetaDataService>().SaveMetaData(new MetaData("r-1", Seed.PtNum, MetaDataType.Photo) { MIMEType = "image/jpeg" }, jpeg));
        Connectivity.NetworkAccess = NetworkAccess.None;
        try { Assert.Equal(SetCustomNodeIdResult.Local, await app.Get<ICustomNodeIdService>().SetCustomNodeId(Seed.Asset1, "QR-NEW-101")); }
        finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }
        await app.Get<IRoutesService>().ForceCompleteRoute("r-1");
        await app.Get<IComplianceService>().SaveCompliance(new List<string> { Seed.Asset2 }, ComplianceStatus.UNDER_MAINTENANCE, "r-2");

        // The upload button.
        await Upload(screen);
        Assert.Empty(screen.Of(nameof(IUploadView.OnUploadShowUploadFinishedWithErrors)));
        Assert.Empty(screen.Of(nameof(IUploadView.OnUploadMeasurementsFailed)));

        // On the server.
        var store = app.Backend.Store;
        var posted = store.Measurements.ToDictionary(m => (m.PointID, m.MeasurementType));
        var numeric = posted[(Seed.PtNum, "numeric")];
        Assert.Equal((80.0, "C", "r-1"), (numeric.NumericData.Value, numeric.NumericData.Unit, numeric.Tags.RouteId));
        Assert.Equal("Low", posted[(Seed.PtSingle, "single_choice")].SingleChoiceData.Answer);
        Assert.Equal("Gauge glass cracked", posted[(Seed.PtNum, "note")].Note);
        Assert.Equal((Convert.ToBase64String(jpeg), "image/jpeg"), (posted[(Seed.PtNum, "media")].Media, posted[(Seed.PtNum, "media")].MIMEType));
        Assert.Equal(ComplianceStatus.UNDER_MAINTENANCE, posted[(Seed.Asset2, "missing_data")].MissingData.Reason);
        Assert.Equal(5, posted.Count);
        Assert.Contains(store.RouteStatuses, s => (s.RouteID, s.Status) == ("r-1", ApiRouteStatus.PARTIALLY_COMPLETED));
        Assert.Contains(store.RouteStatuses, s => (s.RouteID, s.Status) == ("r-2", ApiRouteStatus.COMPLETED));
        Assert.Equal((Seed.Asset1, "QR-NEW-101", true), store.QRCodes.Select(q => (q.AssetId, q.QRCode, q.DidUpdate)).Single());

        // On the device: nothing left to upload. The route statuses went first: the route's
        // metadata were not yet synced then, so they were not cleared with the route.
        Assert.Empty(await app.Get<ISQLiteMeasurementRepository>().GetAllUnsynced());
        Assert.Empty(await app.Get<ISQLiteMetadataRepository>().GetAllUnsynced());
        Assert.Equal(2, (await app.Get<ISQLiteMetadataRepository>().GetAllSynced()).Count);
        Assert.Empty(await app.Get<ISQLiteCustomNodeIdRepository>().GetLocalChanges());
        Assert.DoesNotContain(await app.Get<ISQLiteRoutesRepository>().GetUnSyncedRoutes(), r => r.Id is "r-1" or "r-2");
    }

    private static async Task Upload(FakeView screen)
    {
        Assert.True(await ((Func<Task<bool>>)screen.Of("set_OnUploadClicked").Last()[0])());
        await Until(() => screen.Of(nameof(IUploadView.OnUploadSetUploadButtonState)).Any(a => (SyncButtonState)a[0] == SyncButtonState.SyncButtonStateCompleted));
    }

    [Fact]
    public async Task MeasurementOfAPointRemovedOnTheServerIsDroppedWithANotice()
    {
        var app = await TestApp.StartWithBackendAsync();
        var (_, screen) = await SignInAndDownload(app);
        var measurements = app.Get<IMeasurementService>();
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
        pump.Metadata.Add(new() { Key = "customNodeIdTimestamp", Value = DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeMilliseconds().ToString() });
        app.Backend.Data.Hierarchy.RemoveAll(n => n.Id == Seed.Asset2);

        await Upload(screen);

        // The server's newer code wins on the device; the removed fan's link is dropped.
        Assert.Equal(("PUMP-OFFLINE", false), app.Backend.Store.QRCodes.Select(q => (q.QRCode, q.DidUpdate)).Single());
        Assert.Equal("PUMP-OTHER", pump.Metadata.Single(m => m.Key == "customNodeId").Value);
        Assert.Equal(new[] { Seed.Asset1 }, await repository.FindNodeIds("PUMP-OTHER"));
        Assert.Empty(await repository.FindNodeIds("PUMP-OFFLINE"));
        Assert.False(await repository.IsLinked(Seed.Asset2));
        Assert.Empty(await repository.GetLocalChanges());
    }
}
