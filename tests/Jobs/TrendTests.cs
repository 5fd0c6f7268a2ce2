using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Models;
using BrilaNor.Core.Plots;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;
using OxyPlot.Annotations;
using OxyPlot.Series;

namespace BrilaNor.Tests.Jobs;

// J22: the trend of a point: the server's latest values of the point turned into a plot with
// the readings and the point's alarm limits.
public class TrendTests
{
    [Fact]
    public async Task TrendShowsTheServersReadingsWithTheAlarmLines()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        await app.Get<IRoutesSyncService>().PerformDownload(_ => { }, _ => { });
        app.Get<IPointsPagePayload>().Populate(Seed.Floc1, "r-1");
        app.Get<IPointsPagePayload>().GoToPoint(Seed.PtNum, Seed.Asset1);
        var (view, screen) = FakeView.Create<ITrendView>();

        new TrendPresenter(view).InitView();
        for (var i = 0; i < 200 && screen.Of(nameof(ITrendView.SetTrends)).Count == 0; i++) await Task.Delay(20);

        Assert.Equal("Bearing temperature", screen.Last<string>(nameof(ITrendView.SetPointName)));
        var model = Assert.Single(screen.Last<List<PlotModelBuilder>>(nameof(ITrendView.SetTrends))).Build();
        Assert.Equal("C", model.Axes[0].Title);
        var series = Assert.IsType<LineSeries>(Assert.Single(model.Series));
        Assert.Equal(new[] { 61.5, 64.0, 78.2 }, series.Points.Select(p => p.Y));
        Assert.Equal(new[] { 90.0, 75, 0, 10 }, model.Annotations.OfType<LineAnnotation>().Select(a => a.Y));
    }
}
