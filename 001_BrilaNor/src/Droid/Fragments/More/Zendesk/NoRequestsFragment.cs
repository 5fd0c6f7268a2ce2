/*
 * A support screen shown when the user has no requests yet, offering a single button to create a
 * ticket. The click goes to the presenter, which calls OnCreateTicketTapped back to do the
 * navigation.
 */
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
    public class NoRequestsFragment : BaseFragment, INoRequestsView
    {
        private readonly NoRequestsPresenter presenter;

        Button submitButton;

        public NoRequestsFragment() : base()
        {
            presenter = new NoRequestsPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_zendesk_no_requests, container, false);

            Title = TK.More.SupportTitle.Translate();

            submitButton = view.FindViewById<Button>(Resource.Id.submitButton);

            // The fragment doesn't navigate here; it waits for the presenter to call back.
            submitButton.Click += (sender, args) => presenter.CreateTicketTapped();

            return view;
        }

        public void OnCreateTicketTapped()
        {
            // When a ticket-creation screen is already on the back stack, the app returns to it. A
            // new one is pushed only when none is found.
            if (!NavigationService.NavigateBackTo<CreateTicketFragment>())
            {
                NavigationService.NavigateTo(new CreateTicketFragment(), false);
            }
        }
    }
}
