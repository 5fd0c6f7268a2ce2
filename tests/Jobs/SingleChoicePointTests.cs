using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J14: a single-choice answer is stored with the alarm its answer carries.
public class SingleChoicePointTests
{
    [Fact]
    public async Task AnswerBadShowsTheDangerInstructionAndIsStoredAsDanger()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        await RouteWalkData.OpenPoint(app, TestData.FlocId, TestData.RouteId, TestData.AssetId, TestData.SingleChoicePointId);
        var (view, screen) = FakeView.Create<ISingleChoiceView>();
        var presenter = new SingleChoicePresenter(view);
        await presenter.Init();
        Assert.Equal(new[] { "Good", "Bad" }, screen.Last<List<Choice>>(nameof(IChoiceView.SetChoices)).Select(c => c.Label));

        presenter.OnChoiceSelected(1);

        var instruction = screen.Last<Instruction>(nameof(ISingleChoiceView.SetInstruction));
        Assert.Equal((AlarmStatus.DANGER, "Stop the belt"), (instruction.Status, instruction.Text));
        await Until(() => screen.Of(nameof(IChoiceView.AllowNavigation)).Count == 4);
        Assert.True(screen.Last<bool>(nameof(IChoiceView.AllowNavigation)));
        var stored = await app.Get<IMeasurementService>().GetLatestMeasurementByPointId<ISingleChoiceMeasurement>(TestData.SingleChoicePointId, TestData.RouteId);
        Assert.Equal(("Bad", AlarmStatus.DANGER), (stored.Answer, stored.MeasurementAlarmStatus));
    }
}
