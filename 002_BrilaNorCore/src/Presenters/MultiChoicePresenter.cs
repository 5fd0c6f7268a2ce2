/*
 * Acts as the presenter for a multiple-choice point. Init takes the node from its payload, lets
 * the base ChoicePresenter build the choices, then marks the already selected choices on the view.
 * Each select or deselect updates the flag on one choice, refreshes the list of instructions for
 * the selected choices, and saves all currently selected labels at once.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters
{
    public class MultiChoicePresenter : ChoicePresenter<IMultiChoiceMeasurement, List<string>>, IMultiChoicePresenter
    {
        protected override MeasurementType DataType { get; } = MeasurementType.MultiChoice;
        private readonly IMultiChoiceView view;

        public MultiChoicePresenter(IMultiChoiceView view) : base(view)
        {
            this.view = view;
        }

        public override async Task Init()
        {
            // Navigation stays blocked until the choices are loaded and shown.
            view.AllowNavigation(false);
            var nodePayload = CoreIocContainer.Resolve<IPointMultipleChoisePayload>();
            node = nodePayload.MultiNode;

            await base.Init();

            // Choices already flagged Selected after base Init are marked on the view by their
            // index.
            choices
                .Where(choice => choice.Selected)
                .Select(choice => choice.Index)
                .Each(view.SetChoiceSelected);

            UpdateInstructions();
            view.AllowNavigation(true);
        }

        /// <summary>
        /// The index is used directly on choices. Each toggle saves the full current selection
        /// right away.
        /// </summary>
        public void OnChoiceSelected(int index)
        {
            choices[index].Selected = true;
            UpdateInstructions();
            Save();
        }
        
        public void OnChoiceDeselected(int index)
        {
            choices[index].Selected = false;
            UpdateInstructions();
            Save();
        }

        private void Save()
        {
            // Selected labels are saved in choice order. For example, choices 0 and 2 selected
            // give [label0, label2].
            var values = choices
                .Where(choice => choice.Selected)
                .Select(choice => choice.Label)
                .ToList();
            Save(values);
        }

        private void UpdateInstructions()
        {
            // Only selected choices contribute an instruction, and choices whose instruction is
            // null are dropped.
            var instructions = choices
                .Where(choice => choice.Selected)
                .Select(GetInstruction)
                .Where(instruction => instruction != null)
                .ToList();
            
            view.SetInstructions(instructions);
        }

        protected override async Task<AlarmStatus> GetAlarmStatus(List<string> answers)
        {
            return await AlarmService.GetAlarmStatusByAnswers(node.Node.Id, RouteId.Id, answers);
        }

        protected override async Task<bool> SaveMeasurement(List<string> answers, AlarmStatus alarmStatus)
        {
            // An empty selection is not saved and reports false. Deselecting the last choice
            // therefore stores nothing new.
            if (answers.Count == 0)
            {
                return false;
            }
            return await MeasurementService.SaveMultiChoice(node.Node.Id, RouteId, answers.ToArray(), alarmStatus);
        }

        protected override bool IsAnswerSelected(string answer, IMultiChoiceMeasurement measurement)
        {
            // A null measurement or null answers count as not selected.
            return measurement?.Answers?.Contains(answer) == true;
        }
    }
}
