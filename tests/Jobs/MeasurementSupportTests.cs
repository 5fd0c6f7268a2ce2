using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services.DebugSupport;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace BrilaNor.Tests.Jobs;

// J40: debug support lists the unsynced measurements, shares them as CSV and keeps the slow-BLE
// switch.
public class MeasurementSupportTests
{
    [Fact]
    public async Task UnsyncedMeasurementIsListedAndSharedAndSlowBleIsKept()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        await app.Get<ISQLiteMeasurementRepository>().SetNumericMeasurement(TestData.NumericPointId, TestData.RouteId, 9.5, "mm/s", AlarmStatus.DANGER);
        var (view, screen) = FakeView.Create<IMeasurementSupportView>();
        var presenter = new MeasurementSupportPresenter(view);

        await presenter.Populate();
        var row = Assert.Single(screen.Last<IEnumerable<UnsyncedMeasurement>>(nameof(IMeasurementSupportView.PopulateMeasurementTable)));
        Assert.Equal((TestData.NumericPointId, TestData.RouteId, false), (row.PointId, row.RouteId, row.IsAdHoc));
        Assert.False(screen.Last<bool>(nameof(IMeasurementSupportView.SetSlowBleEnabled)));

        await presenter.ShareData();
        var lines = Share.LastRequest.Text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("pointId,type,takenAt,routeId,isAdHoc,sensorSerialNr", lines[0]);
        Assert.Equal($"{TestData.NumericPointId},Numeric,{row.TakenAt},{TestData.RouteId},False,-", Assert.Single(lines.Skip(1)));

        presenter.SetSlowBleEnabled(true);
        var (again, againScreen) = FakeView.Create<IMeasurementSupportView>();
        await new MeasurementSupportPresenter(again).Populate();
        Assert.True(againScreen.Last<bool>(nameof(IMeasurementSupportView.SetSlowBleEnabled)));
    }
}
