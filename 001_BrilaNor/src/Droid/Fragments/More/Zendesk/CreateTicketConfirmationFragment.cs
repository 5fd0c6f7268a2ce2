/*
 * Confirms a submitted support ticket with a title and message chosen by the presenter, and offers
 * a way back to earlier screens. OnCreateView binds all three views and wires the back button
 * before calling InitView. PopulateView runs only in OnViewCreated, so any callbacks made during
 * either call, such as OnUpdateView or SetAutomationIds, find their fields already assigned. The
 * two navigation callbacks use NavigateBackTo, targeting either the support dashboard or the
 * request list.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
    public class CreateTicketConfirmationFragment : BaseFragment, ICreateTicketConfirmationView
    {
        private readonly CreateTicketConfirmationPresenter presenter;

        private TextView confirmationTitle;
        private TextView confirmationMessage;
        private Button backButton;

        public CreateTicketConfirmationFragment() : base() => this.presenter = new CreateTicketConfirmationPresenter(this);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_more_ticket_confirmation, container, false);

            this.confirmationTitle = view.FindViewById<TextView>(Resource.Id.more_create_ticket_confirmation_title);
            this.confirmationMessage = view.FindViewById<TextView>(Resource.Id.more_create_ticket_confirmation_message);

            this.backButton = view.FindViewById<Button>(Resource.Id.more_create_ticket_back_button);
            // Only forwards the tap; this handler navigates nowhere by itself.
            this.backButton.Click += (sender, args) => presenter.BackToSupportTapped();

            this.presenter.InitView();

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this.presenter.PopulateView();
        }


        public void OnNavigateToSupport() => this.NavigationService.NavigateBackTo<ZendeskDashboardFragment>();

        public void OnNavigateToMyRequests() => this.NavigationService.NavigateBackTo<MyRequestsFragment>();

        /// <summary>
        /// Both texts arrive as XString keys and are translated only here, at display time.
        /// </summary>
        public void OnUpdateView(XString title, XString message)
        {
            this.confirmationTitle.Text = title.Translate();
            this.confirmationMessage.Text = message.Translate();
        }

        /// <summary>
        /// Automation ids are stored in ContentDescription, so UI tests and accessibility services
        /// read the same strings.
        /// </summary>
        public void SetAutomationIds(string backToSupportButtonId, string confirmationMessageId)
        {
            this.backButton.ContentDescription = backToSupportButtonId;
            this.confirmationMessage.ContentDescription = confirmationMessageId;
        }
    }
}
