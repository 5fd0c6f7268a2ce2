/*
 * Single-choice measurement screen built on ChoicePresenter. This class sets the measurement type,
 * the alarm lookup by answer, the save call and the test for which choice is already answered. The
 * label of the chosen option is the answer that gets stored and compared.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters;

public class SingleChoicePresenter : ChoicePresenter<ISingleChoiceMeasurement, string>, IChoicePresenter
{
    private readonly ISingleChoiceView view;
    protected override MeasurementType DataType { get; } = MeasurementType.SingleChoice;

    public SingleChoicePresenter(ISingleChoiceView view) : base(view)
    {
        this.view = view;
    }


    /// <summary>
    /// Navigation stays blocked until loading ends. The node comes from the payload before
    /// base.Init runs. If a choice is already selected, its instruction is shown, but only when
    /// there is one.
    /// </summary>
    public override async Task Init()
    {
        view.AllowNavigation(false);

        var payload = CoreIocContainer.Resolve<IPointSingleChoicePayload>();
        node = payload.MultiNode;

        await base.Init();

        var selectedChoice = choices.FirstOrDefault(choice => choice.Selected);

        if (selectedChoice != null)
        {
            var instruction = GetInstruction(choices[selectedChoice.Index]);
            if (instruction != null)
            {
                view.SetInstruction(instruction);
            }
        }

        view.AllowNavigation(true);
    }

    private void UpdateInstructions(int index)
    {
        view.SetInstruction(GetInstruction(choices[index]));
    }

    /// <summary>
    /// Clears every selected choice first, so exactly one stays selected. Then it shows that
    /// choice's instruction and saves its label right away.
    /// </summary>
    public void OnChoiceSelected(int index)
    {
        foreach (var choice in choices.Where(choice => choice.Selected))
        {
            choice.Selected = false;
        }

        choices[index].Selected = true;
        UpdateInstructions(index);

        Save(index);
    }

    private void Save(int index)
    {
        Save(choices[index].Label);
    }

    /// <summary>
    /// The alarm status is looked up from this node, this route and the chosen answer text.
    /// </summary>
    protected override async Task<AlarmStatus> GetAlarmStatus(string answer)
    {
        return await AlarmService.GetAlarmStatusByAnswer(node.Node.Id, RouteId.Id, answer);
    }

    protected override async Task<bool> SaveMeasurement(string answer, AlarmStatus alarmStatus)
    {
        return await MeasurementService.SaveSingleChoice(node.Node.Id, RouteId, answer, alarmStatus);
    }

    /// <summary>
    /// Exact string match of the stored answer against a choice label; a null measurement matches
    /// no choice.
    /// </summary>
    protected override bool IsAnswerSelected(string answer, ISingleChoiceMeasurement measurement)
    {
        return measurement?.Answer == answer;
    }
}
