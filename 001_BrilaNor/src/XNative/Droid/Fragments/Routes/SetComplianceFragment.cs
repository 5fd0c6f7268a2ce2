/*
 * Lets the user pick one compliance status from a radio list and then save or cancel, acting as
 * the view of a SetCompliancePresenter created in the constructor. Once the view exists,
 * presenter.Init is called, and the presenter then fills the screen through
 * SetComplianceStatusOptions, SetCategoryLabel and SetSaveButtonEnabled. Taps on radio buttons
 * send the chosen option's id to presenter.Select. Layout, Close and SetTitle are virtual so a
 * subclass can change the layout and how the screen is titled and closed.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Foundation;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class SetComplianceFragment : BaseFragment, ISetComplianceView
    {
        private readonly SetCompliancePresenter presenter;

        private RadioGroup radioGroup;
        private TextView instructionText;
        private Button cancelButton;
        private Button saveButton;

        public SetComplianceFragment()
        {
            presenter = new SetCompliancePresenter(this);
        }

        /// <summary>
        /// Overridable layout resource. Any replacement must still contain the ids looked up in
        /// OnCreateView.
        /// </summary>
        protected virtual int Layout => Resource.Layout.fragment_set_compliance;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Layout, container, false);

            this.radioGroup = view.FindViewById<RadioGroup>(Resource.Id.complianceSelect);
            this.instructionText = view.FindViewById<TextView>(Resource.Id.instructionText);
            this.cancelButton = view.FindViewById<Button>(Resource.Id.cancelButton);
            this.saveButton = view.FindViewById<Button>(Resource.Id.saveButton);

            cancelButton.Click += (s, a) => presenter.Cancel();
            saveButton.Click += (s, a) => presenter.Save();

            // A clickable root consumes taps on empty areas instead of letting them reach views
            // behind this fragment.
            view.Clickable = true;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Called only after all controls are found, so the presenter's callbacks can fill
            // them.
            presenter.Init();
        }

        /// <summary>
        /// Default close goes back through NavigationService and does nothing when there is none.
        /// </summary>
        public virtual void Close()
        {
            NavigationService?.NavigateBack();
        }

        public void SetComplianceStatusOptions(List<ComplianceStatusViewModel> options)
        {
            // Clearing first lets repeated calls replace the options instead of adding duplicates.
            radioGroup.RemoveAllViews();
            foreach (var option in options)
            {
                radioGroup.AddView(CreateRadioButton(option));
            }
        }

        public void SetSaveButtonEnabled(bool enabled)
        {
            saveButton.Enabled = enabled;
        }

        public void SetCategoryLabel(XString categoryLabel)
        {
            instructionText.Text = categoryLabel.Translate();
        }

        /// <summary>
        /// The option's Id is stored in Tag and read back with ToString on click. The content
        /// description uses the translated name, so a name "Yes" becomes "SetCompliance.row_Yes".
        /// </summary>
        private RadioButton CreateRadioButton(ComplianceStatusViewModel alternative)
        {
            var radioButton = new RadioButton(Context)
            {
                Tag = alternative.Id,
                Text = alternative.Name.Translate()
            };

            radioButton.Click += (s, a) =>
            {
                if (s is RadioButton rb)
                {
                    presenter.Select(rb.Tag.ToString());
                }
            };

            radioButton.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                BottomMargin = 90
            };

            radioButton.ContentDescription = $"SetCompliance.row_{radioButton.Text}";

            return radioButton;
        }

        /// <summary>
        /// Does nothing here, because the base layout has no title to set.
        /// </summary>
        public virtual void SetTitle(string title)
        { }

        public void SetAutomationId(string saveButtonId)
        {
            saveButton.ContentDescription = saveButtonId;
        }
    }
}
