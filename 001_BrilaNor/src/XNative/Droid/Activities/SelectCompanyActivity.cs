/*
 * Presents a company picker in a fixed, expanded bottom sheet and returns the outcome to the
 * calling activity. The SelectCompanyPresenter fills the list on each resume through OnUpdateView,
 * or switches to an empty state that leaves only a logout button. A tap on a row maps the tapped
 * view back to its adapter position and reports that item to the presenter. OK awaits confirmation
 * and then finishes with whether the company changed. Logout ends through LoggedOut, which
 * finishes with a flag asking the caller to return to the initial activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Text;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomSheet;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using System.Collections.Generic;

namespace BrilaNor.XNative.Droid.Activities
{
    [Activity(Label = "SelectCompanyActivity", Theme = "@style/AppTheme.BottomSheet", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SelectCompanyActivity : BaseCompatActivity, View.IOnClickListener, ISelectCompanyView
    {
        RecyclerView recyclerView;
        TextView emptyStateLabel;
        BrilaNor.Droid.Fragments.More.SelectCompanyAdapter adapter;
        Button okButton;
        Button logoutButton;
        TextView instructionLabel;
        SelectCompanyPresenter presenter;

        /// <summary>
        /// Intent extra that lets the back key close the sheet. When it is absent, or there is no
        /// intent, back is blocked.
        /// </summary>
        public const string ShouldAllowBackKey = "ShouldAllowBackKey";
        bool shouldAllowBack;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            shouldAllowBack = this.Intent?.GetBooleanExtra(ShouldAllowBackKey, false) ?? false;
            this.SetContentView(Resource.Layout.activity_select_company);

            recyclerView = FindViewById<RecyclerView>(Resource.Id.companiesRecyclerView);
            emptyStateLabel = FindViewById<TextView>(Resource.Id.selectCompany_emptyStateLabel);
            okButton = FindViewById<Button>(Resource.Id.selectCompaniesOkButton);
            okButton.Click += OkButton_Click;
            okButton.ContentDescription = "selectCompany.okButton";

            logoutButton = FindViewById<Button>(Resource.Id.selectCompanyLogoutButton);
            logoutButton.Click += LogoutButton_Click;

            // The adapter is given this activity, and OnClick below resolves which row was tapped.
            adapter = new BrilaNor.Droid.Fragments.More.SelectCompanyAdapter(this);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));

            instructionLabel = FindViewById<TextView>(Resource.Id.instructionLabel);
            instructionLabel.Text = TK.More.CompanySelectionFooter.Translate();

            presenter = new SelectCompanyPresenter(this);
            // The empty-state label starts hidden. ShowEmptyState and HideEmptyState switch
            // between it and the list.
            emptyStateLabel.Visibility = ViewStates.Gone;
            Title = TK.More.SelectCompanyTitle.Translate();

            var layout = FindViewById<LinearLayout>(Resource.Id.bottom_sheet);

            BottomSheetBehavior bottomSheetBehavior = BottomSheetBehavior.From(layout);
            // The sheet is locked open: not draggable, not hideable and expanded. It can only be
            // left through the buttons or an allowed back press.
            bottomSheetBehavior.FitToContents = true;
            bottomSheetBehavior.Draggable = false;
            bottomSheetBehavior.Hideable = false;
            bottomSheetBehavior.State = BottomSheetBehavior.StateExpanded;
            bottomSheetBehavior.PeekHeight = (int)BottomSheetBehavior.StateExpanded;

            // The lambda reads the field on each back press, so the decision follows
            // shouldAllowBack at that moment.
            OnBackPressedDispatcher.AddCallback(this, new BackPressedFinishActivityCallback(this, () => shouldAllowBack));
        }

        protected override async void OnResume()
        {
            base.OnResume();
            if (presenter != null)
            {
                await presenter.Populate();
            }
        }

        async void OkButton_Click(object sender, System.EventArgs e)
        {
            // The result is built only after confirmation completes, so CompanyDidChange reflects
            // the confirmed selection.
            await presenter.ConfirmCompanySelected();
            SetActivityResultAndFinish();
        }

        async void LogoutButton_Click(object sender, System.EventArgs e)
        {
            // This handler does not finish the activity; LoggedOut does that.
            await presenter.Logout();
        }

        public void LoggedOut()
        {
            var intent = new Intent();
            // Result extra telling the caller to go back to the initial activity after logout.
            intent.PutExtra("GO_TO_INITIAL_ACTIVITY", true);
            SetResult(Result.Ok, intent);
            Finish();
        }

        public void SetActivityResultAndFinish()
        {
            var intent = new Intent();
            // Result extra holding the presenter's answer to whether the selected company changed.
            intent.PutExtra("COMPANY_DID_CHANGE", presenter.CompanyDidChange());
            SetResult(Result.Ok, intent);
            Finish();
        }

        public void OnClick(View v)
        {
            // The value is null only when recyclerView is null. Otherwise it is the tapped child's
            // layout position, used as the index into adapter.Items.
            var position = recyclerView?.GetChildLayoutPosition(v);
            if (position != null)
            {
                var key = (int)position.Value;
                var item = adapter.Items[key];
                presenter.CompanySelected(item);
            }
        }

        public void OnUpdateView(List<SelectCompanyItem> companies)
        {
            adapter.Items = companies;
            adapter.NotifyDataSetChanged();
        }

        public void ShowEmptyState(XString title, XString label)
        {
            var titleRawValue = title.Translate();
            var labelRawValue = label.Translate();

            // The translated title and label are combined into HTML and rendered in the single
            // empty-state label.
            emptyStateLabel.TextFormatted = HtmlCompat.FromHtml($"<h1'>{titleRawValue}</h1>{labelRawValue}", HtmlCompat.FromHtmlModeLegacy);
            emptyStateLabel.Visibility = ViewStates.Visible;
            recyclerView.Visibility = ViewStates.Gone;
            instructionLabel.Visibility = ViewStates.Gone;
            okButton.Visibility = ViewStates.Gone;
            // In the empty state, logout replaces OK as the only action and is re-enabled.
            logoutButton.Visibility = ViewStates.Visible;
            logoutButton.Enabled = true;
        }

        public void HideEmptyState()
        {
            emptyStateLabel.Visibility = ViewStates.Gone;
            recyclerView.Visibility = ViewStates.Visible;
            instructionLabel.Visibility = ViewStates.Visible;
            okButton.Visibility = ViewStates.Visible;
            // Showing the list hides logout again, leaving OK and the instruction label.
            logoutButton.Visibility = ViewStates.Gone;
        }

        public void SetOkButtonEnabled(bool enabled)
        {
            okButton.Enabled = enabled;
        }
    }
}
