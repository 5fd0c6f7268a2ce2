/*
 * Defines row models for choice answers and alarm instructions, plus a base presenter for points
 * answered by picking from a list. Init loads the point's alarm threshold and latest measurement,
 * then builds one Choice per answer and asks the subclass which ones are selected. Saves are added
 * to a SaveQueue whose callback, SaveQueued, blocks navigation, deletes the latest measurement's
 * data, gets the alarm status and stores the new selection. GetInstruction matches a choice to the
 * inspection threshold entry at the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters
{
    public class Choice
    {
        public bool Selected { get; set;  }
        public string Label { get; set;  }
        public int Index { get; set; }
        public string AutomationId { get; set; }
    }

    public class Instruction
    {
        public XString StatusLabel { get; set; }
        public AlarmStatus Status { get; set; }
        public string Text { get; set; }
        public string AutomationId { get; set; }
    }

    /// <summary>
    /// T is the measurement type read back to mark selections; S is the selection type a subclass
    /// saves.
    /// </summary>
    public abstract class ChoicePresenter<T, S> : NodePresenter
        where T : IMeasurement
        where S : class
    {
        private readonly IChoiceView view;
        private readonly SaveQueue<S> saveQueue;
        private AlarmThreshold alarms;
        protected List<Choice> choices;

        protected ChoicePresenter(IChoiceView view) : base(view)
        {
            this.view = view;
            saveQueue = new SaveQueue<S>(SaveQueued);
        }

        public virtual async Task Init()
        {
            InitView();

            var pointId = node.Node.Id;
            var routeId = RouteId.Id;
            alarms = await AlarmService.GetAlarmThreshold(pointId, routeId, DataType, true);
            var measurement = await MeasurementService.GetLatestMeasurementByPointId<T>(node.Node.Id, RouteId.Id);
            // Index is the answer's position in node.Node.Answers, which GetInstruction uses to
            // look up alarms.Choices.
            choices = node.Node.Answers
                         .Select((answer, i) => new Choice
                         {
                             Label = answer,
                             Selected = IsAnswerSelected(answer, measurement),
                             Index = i,
                             AutomationId = "Choice.row_answer_" + answer
                         })
                         .ToList();
            // The view gets a new list holding the same Choice objects, so adding or removing
            // items on one side does not change the other's list.
            view.SetChoices(new List<Choice>(choices));
            await LoadAdditionalFiles();
        }
        abstract protected Task<AlarmStatus> GetAlarmStatus(S selection);
        protected void Save(S thing)
        {
            saveQueue.Add(thing);
        }

        private async Task SaveQueued(S dequeued)
        {
            view.AllowNavigation(false);
            var measurement = await MeasurementService.GetLatestMeasurementByPointId<T>(node.Node.Id, RouteId.Id);

            // When there is no previous measurement, nothing is deleted before the save.
            var id = measurement != null ? measurement.Id : null;

            if (id != null)
            {
                await MeasurementService.DeleteDataForMeasurement(id);
            }

            var selection = dequeued;
            var alarmStatus = await GetAlarmStatus(dequeued);
            await SaveMeasurement(selection, alarmStatus);

            // If any earlier step throws, this line is never reached and navigation stays blocked.
            view.AllowNavigation(true);
        }

        protected Instruction GetInstruction(Choice choice)
        {
            // No instruction is returned without thresholds, for a non-inspection threshold, or
            // when the choice index lies past the end of the threshold's choice list.
            if (alarms == null ||
                alarms.Type != ThresholdType.INSPECTION ||
                choice.Index >= alarms.Choices.Count)
            {
                return null;
            }

            var data = alarms.Choices[choice.Index];
            // An entry yields an instruction when its status is DANGER or ALERT, even with empty
            // text, or when it has instruction text, whatever its status.
            if (data.Status == AlarmStatus.DANGER || data.Status == AlarmStatus.ALERT || !string.IsNullOrEmpty(data.Instruction))
            {
                var title = AlarmStatusStrings.GetTitle(data.Status);
                return new Instruction
                {
                    Status = data.Status,
                    Text = data.Instruction,
                    StatusLabel = title,
                    AutomationId = "Choice.row_instruction_" + data.Instruction
                };
            }

            return null;
        }

        abstract protected Task<bool> SaveMeasurement(S selection, AlarmStatus alarmStatus);
        abstract protected MeasurementType DataType { get; }
        abstract protected bool IsAnswerSelected(string answer, T measurement);
    }
}
