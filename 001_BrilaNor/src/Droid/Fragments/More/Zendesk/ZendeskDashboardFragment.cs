/*
 * The support hub with three buttons: FAQ, submit a request, and my requests. A click disables its
 * button and passes the matching action to the presenter. The presenter replies through one of the
 * On…Selected callbacks, or OnNoRequests, to choose the next screen. IsLoading shows the progress
 * bar and enables or disables all three buttons together.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.Droid;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
    public class ZendeskDashboardFragment : BaseFragment, IZendeskDashboardView
    {
        private readonly ZendeskDashboardPresenter presenter;

        Button faqButton;
        Button submitARequestButton;
        Button myRequestsButton;

        ProgressBar progressBar;

        public ZendeskDashboardFragment()
            : base()
        {
            presenter = new ZendeskDashboardPresenter(this);
        }

        /// <summary>
        /// The fragment's UI initialization
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_zendesk, container, false);

            Title = TK.More.SupportTitle.Translate();

            faqButton = view.FindViewById<Button>(Resource.Id.faqButton);
            submitARequestButton = view.FindViewById<Button>(Resource.Id.submitARequestButton);
            myRequestsButton = view.FindViewById<Button>(Resource.Id.myRequestsButton);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            faqButton.Text = TK.Support.ZendeskFaq.Translate();
            faqButton.Click += FaqButtonOnClick;

            submitARequestButton.Click += SubmitARequestButtonOnClick;
            submitARequestButton.Text = TK.Support.SubmitZendeskRequest.Translate();

            myRequestsButton.Click += MyRequestsButtonOnClick;
            myRequestsButton.Text = TK.Support.MyZendeskRequests.Translate();

            // The presenter is initialised after every view is looked up, so SetAutomationIds and
            // IsLoading can reach the buttons and the progress bar.
            presenter.InitView();

            return view;
        }

        /// <summary>
        /// The handlers are named methods rather than lambdas so that they can be unsubscribed
        /// here, which keeps a recreated view from receiving duplicate clicks.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            faqButton.Click -= FaqButtonOnClick;
            submitARequestButton.Click -= SubmitARequestButtonOnClick;
            myRequestsButton.Click -= MyRequestsButtonOnClick;
        }

        public void OnFAQSelected()
        {
            NavigateTo(new KnowledgeBaseFragment());
        }

        public void OnSubmitARequestSelected()
        {
            NavigateTo(new CreateTicketFragment());
        }

        public void OnMyRequestsSelected()
        {
            NavigateTo(new MyRequestsFragment());
        }

        /// <summary>
        /// The presenter can send "my requests" here instead of to OnMyRequestsSelected, which
        /// shows the empty-state screen.
        /// </summary>
        public void OnNoRequests()
        {
            NavigateTo(new NoRequestsFragment());
        }

        /// <summary>
        /// FAQ button was selected
        /// </summary>
        private async void FaqButtonOnClick(object sender, EventArgs e)
        {
            // Disabling before the await blocks repeated taps. In the code shown, only
            // IsLoading(false) or a newly created view enables the button again.
            faqButton.Enabled = false;
            await presenter.ActionSelected(ZendeskDashboardActions.FAQ);
        }

        /// <summary>
        /// SubmitARequest button was selected
        /// </summary>
        private async void SubmitARequestButtonOnClick(object sender, EventArgs e)
        {
            submitARequestButton.Enabled = false;
            await presenter.ActionSelected(ZendeskDashboardActions.SubmitARequest);
        }

        /// <summary>
        /// MyRequests button was selected
        /// </summary>
        private async void MyRequestsButtonOnClick(object sender, EventArgs e)
        {
            myRequestsButton.Enabled = false;
            await presenter.ActionSelected(ZendeskDashboardActions.MyRequests);
        }

        public void SetAutomationIds(string faqButtonId, string submitRequestButtonId, string myRequestButtonId)
        {
            faqButton.ContentDescription = faqButtonId;
            submitARequestButton.ContentDescription = submitRequestButtonId;
            myRequestsButton.ContentDescription = myRequestButtonId;
        }

        public void IsLoading(bool loading)
        {
            // Invisible hides the bar but keeps its space in the layout, so the buttons don't
            // shift.
            progressBar.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;

            // While loading, all three buttons are disabled together. When loading ends, all three
            // are enabled, including one disabled by its own click.
            new[] { faqButton, submitARequestButton, myRequestsButton }.Each(btn => btn.Enabled = !loading);
        }
    }
}
