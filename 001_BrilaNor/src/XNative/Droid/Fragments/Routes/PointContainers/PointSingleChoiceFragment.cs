/*
 * Shows a single-choice point as a RadioGroup with one button per Choice from a
 * SingleChoicePresenter, and forwards the tapped button's Index to the presenter. The created
 * buttons are also kept in a list, so the presenter can later check one by position through
 * SetChoiceSelected. Alarm display reuses SingleMultiChoiceBaseFragment. SetInstruction turns one
 * optional instruction into the list that the base class expects. The presenter's lifecycle and
 * the additional-info handler follow the same order as in the multiple-choice fragment.
 */
using Android.Views;
using Android.OS;
using Android.Widget;
using BrilaNor.Core.Presenters;
using System.Collections.Generic;
using System.Linq;
using BrilaNor.Core.Utils;
using System;

namespace BrilaNor.XNative.Droid.Fragments.Routes.PointContainers
{
    public class PointSingleChoiceFragment : SingleMultiChoiceBaseFragment, ISingleChoiceView
    {
        private List<RadioButton> radioButtons;

        private IChoicePresenter presenter { get; set; }

        private RadioGroup optionsRadioGroup;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            presenter = new SingleChoicePresenter(this);
            return inflater.Inflate(Resource.Layout.fragment_single_choice, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            optionsRadioGroup = view.FindViewById<RadioGroup>(Resource.Id.fragment_point_single_choice_options);
            // These are the same alarm view ids as in the multiple-choice layout; the base class
            // writes to these fields.
            alarmIcon = view.FindViewById<ImageView>(Resource.Id.fragment_multiple_choice_point_alarm_icon);
            alarmText = view.FindViewById<TextView>(Resource.Id.fragment_multiple_choice_point_alarm_text);
            alarmInstructionText = view.FindViewById<TextView>(Resource.Id.fragment_multiple_choice_point_alarm_instruction_text);
        }

        private void AdditionalInfoClicked()
        {
            (this.presenter as NodePresenter)?.OnAdditionalInformationTapped(ShowOptions);
        }

        public override async void OnResume()
        {
            base.OnResume();
            if (PointsActivity != null)
            {
                PointsActivity.AdditionalInfoClickedAction += AdditionalInfoClicked;
            }
            await presenter.Init();
        }

        public override void OnPause()
        {
            if (PointsActivity != null)
            {
                PointsActivity.AdditionalInfoClickedAction -= AdditionalInfoClicked;
            }
            base.OnPause();
        }

        public void SetInstruction(Instruction instruction)
        {
            if(Context == null)
            {
                return;
            }
            // A null instruction becomes an empty list, which makes the base class clear the alarm
            // text, icon and instruction text.
            var instructions = new List<Instruction>();
            if(instruction != null)
            {
                instructions.Add(instruction);
            }
            SetInstructions(instructions);
        }

        public void SetChoices(List<Choice> choices)
        {
            if (Context == null)
            {
                return;
            }
            this.optionsRadioGroup.RemoveAllViews();
            // The list is kept in Choice order so SetChoiceSelected can index it; each call
            // replaces it.
            this.radioButtons = choices.Select(CreateRadioButton).ToList();
            radioButtons.ForEach((view) =>
            {
                this.optionsRadioGroup.AddView(view);

                // RadioGroup gives added children params that are LinearLayout params, so the cast
                // holds. The 90 px margin is set after AddView because the params exist only from
                // then on.
                var layoutParams = (LinearLayout.LayoutParams)view.LayoutParameters;
                layoutParams.BottomMargin = 90;
                view.LayoutParameters = layoutParams;
            });
        }

        private RadioButton CreateRadioButton(Choice choice)
        {
            var radioButton = new RadioButton(Context)
            {
                Id = choice.Index,
                Checked = choice.Selected,
                Text = choice.Label,
                ContentDescription = choice.AutomationId
            };
            radioButton.Click += OnRadioButtonSelected(choice);
            return radioButton;
        }

        private EventHandler OnRadioButtonSelected(Choice choice)
        {
            // Only selections are reported; tapping a checked radio button does not uncheck it, so
            // there is no deselect path.
            return (sender, args) => presenter.OnChoiceSelected(choice.Index);
        }

        public void SetChoiceSelected(int index)
        {
            if(Context == null)
            {
                return;
            }
            // index is a position in radioButtons, so SetChoices must already have run and index
            // must be below its count. Checking one button makes the RadioGroup uncheck the
            // others.
            radioButtons[index].Checked = true;
        }

        public void SetHasAdditionalFile()
        {

        }

        public void OnShowAdditionalFile(Core.Services.AssetImage.AdditionalFileVM additionalFile) => PointsActivity?.ShowAdditionalFile(additionalFile);

        public void OnDowloadingAdditionalFile(bool downloading) => PointsActivity?.SetLoadingAdditionalFiles(downloading);

        public void AllowNavigation(bool allowNavigation)
        {
            PointsActivity?.EnableNavigation(allowNavigation);
        }
    }
}
