/*
 * Shows a multiple-choice point as a column of checkboxes built from the Choice list of a
 * MultiChoicePresenter. SingleMultiChoiceBaseFragment handles the alarm widgets and instruction
 * text. Each checkbox click reports its choice Index to the presenter as a selection or a
 * deselection, depending on the box's new state. The presenter is created in OnCreateView and
 * initialized in OnResume after the additional-info handler is attached, and OnPause removes that
 * handler.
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
    public class PointMultipleChoiceFragment : SingleMultiChoiceBaseFragment, IMultiChoiceView
    {
        private LinearLayout optionsLayout;
        private IMultiChoicePresenter presenter { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            presenter = new MultiChoicePresenter(this);
            return inflater.Inflate(Resource.Layout.fragment_multiple_choice, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // These alarm fields belong to the base class, which fills them in SetInstructions;
            // this layout supplies the ids.
            optionsLayout = view.FindViewById<LinearLayout>(Resource.Id.fragment_point_multiple_choice_options);
            alarmIcon = view.FindViewById<ImageView>(Resource.Id.fragment_multiple_choice_point_alarm_icon);
            alarmText = view.FindViewById<TextView>(Resource.Id.fragment_multiple_choice_point_alarm_text);
            alarmInstructionText = view.FindViewById<TextView>(Resource.Id.fragment_multiple_choice_point_alarm_instruction_text);
        }

        public void SetChoices(List<Choice> choices)
        {
            // A detached fragment has no Context to build checkboxes with, so the call is ignored.
            if(Context == null)
            {
                return;
            }
            // Existing boxes are cleared, so a repeated call replaces the options rather than
            // appending to them.
            this.optionsLayout.RemoveAllViews();
            choices.Select(CreateCheckBox).Each((view) =>
            {
                this.optionsLayout.AddView(view);

                // A box created in code has layout params only after AddView to the LinearLayout,
                // so the 90 px bottom margin is set afterwards.
                var layoutParams = (LinearLayout.LayoutParams)view.LayoutParameters;
                layoutParams.BottomMargin = 90;
                view.LayoutParameters = layoutParams;
            });
        }

        /// <summary>
        /// Only a presenter that is a NodePresenter receives the tap; for any other presenter the
        /// tap does nothing.
        /// </summary>
        private void AdditionalInfoClicked()
        {
            (this.presenter as NodePresenter)?.OnAdditionalInformationTapped(ShowOptions);
        }

        public override async void OnResume()
        {
            base.OnResume();
            if (PointsActivity != null)
            {
                // Attached before Init is awaited, so taps that arrive during initialization
                // already reach the presenter.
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

        private CheckBox CreateCheckBox(Choice choice)
        {
            var checkBox = new CheckBox(Context)
            {
                Checked = choice.Selected,
                Text = choice.Label,
                ContentDescription = choice.AutomationId
            };
            // Each box gets its own handler closed over its Choice, so the reported index does not
            // depend on the view's position.
            checkBox.Click += OnCheckboxClicked(choice);
            return checkBox;
        }

        private EventHandler OnCheckboxClicked(Choice choice)
        {
            return (sender, args) =>
            {
                if (sender is CheckBox control)
                {
                    // Click fires after the box has toggled, so Checked holds the new state: true
                    // means the choice was just selected.
                    if (control.Checked)
                    {
                        presenter.OnChoiceSelected(choice.Index);
                    }
                    else
                    {
                        presenter.OnChoiceDeselected(choice.Index);
                    }
                }
            };
        }

        public void SetChoiceSelected(int index)
        {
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
