/*
 * Drives the numeric point presenter through one edit. Once the route walk data has opened the
 * numeric point, the presenter starts with no measurement (NO_DATA) and is given 9.5 while
 * editing. It is then checked for the ALERT status on the view, navigation allowed again, and the
 * stored measurement with its unit and alarm status.
 */
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// The numeric point's alarm level beyond its screen test (Screens/RouteJobsScreenTests, a value in the danger
// window): a value at or above the window's high limit is an alert.
public class NumericPointTests
{
    [Fact]
    public async Task ValueAtOrAboveTheInnerHighLimitShowsAlertAndIsStored()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        await RouteWalkData.OpenPoint(app, TestData.FlocId, TestData.RouteId, TestData.AssetId, TestData.NumericPointId);
        var (view, screen) = FakeView.Create<INumericPointView>();
        var presenter = new NumericPointPresenter(view, new CoreCircularGauge(1), new CoreLevelGauge(1));
        await presenter.Init();
        Assert.Equal(AlarmStatus.NO_DATA, screen.Last<AlarmStatus>(nameof(INodeView.SetAlarmStatus)));

        presenter.SetIsEditing(true);
        // The value goes in while editing is on; the alarm status and AllowNavigation are read
        // only after editing is switched off.
        await presenter.OnNumericInput("9.5");
        presenter.SetIsEditing(false);

        Assert.Equal(AlarmStatus.ALERT, screen.Last<AlarmStatus>(nameof(INodeView.SetAlarmStatus)));
        Assert.True(screen.Last<bool>(nameof(INumericPointView.AllowNavigation)));
        var stored = await app.Get<IMeasurementService>().GetLatestMeasurementByPointId<INumericValueMeasurement>(TestData.NumericPointId, TestData.RouteId);
        Assert.Equal((9.5, "mm/s", AlarmStatus.ALERT), (stored.Value, stored.Unit, stored.MeasurementAlarmStatus));
        // The has-data flag is set asynchronously, so it is polled rather than asserted once.
        await Until(() => screen.Of(nameof(INodeView.SetHasData)).Any(a => (bool)a[0]));
    }
}
