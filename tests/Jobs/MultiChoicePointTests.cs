using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J15: the chosen answers of a multi-choice point are stored together with the highest alarm among them.
public class MultiChoicePointTests
{
    [Fact]
    public async Task NoiseAndLeakAreStoredAsAlertWithTheLeakInstruction()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        await RouteWalkData.OpenPoint(app, TestData.FlocId, TestData.RouteId, TestData.AssetId, TestData.MultiChoicePointId);
        var (view, screen) = FakeView.Create<IMultiChoiceView>();
        var presenter = new MultiChoicePresenter(view);
        await presenter.Init();

        presenter.OnChoiceSelected(0);
        presenter.OnChoiceSelected(1);

        var instruction = Assert.Single(screen.Last<List<Instruction>>(nameof(IMultiChoiceView.SetInstructions)));
        Assert.Equal((AlarmStatus.ALERT, "Tighten the seal"), (instruction.Status, instruction.Text));
        IMultiChoiceMeasurement stored = null;
        await Until(async () => (stored = await app.Get<IMeasurementService>().GetLatestMeasurementByPointId<IMultiChoiceMeasurement>(
            TestData.MultiChoicePointId, TestData.RouteId))?.Answers.Length == 2);
        Assert.Equal(new[] { "Leak", "Noise" }, stored.Answers.Order());
        Assert.Equal(AlarmStatus.ALERT, stored.MeasurementAlarmStatus);
    }
}
