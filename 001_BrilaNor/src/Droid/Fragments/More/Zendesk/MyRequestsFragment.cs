/*
 * Shows the user's support requests and passes a tapped ticket to the presenter through
 * TicketTapped. Populate runs once the view exists, and the presenter delivers tickets through
 * OnRefreshView. The tap handler is attached only while the fragment is resumed.
 * OnNavigateToTicketDetails opens the details screen whenever the presenter calls it.
 */
using Android.OS;
using Android.Views;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Zendesk;
using BrilaNor.XNative.Droid.Fragments;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.Core.Utils;
using BrilaNor.Core;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
	public class MyRequestsFragment : BaseFragment, IMyRequestsView
	{
        private readonly MyRequestsPresenter presenter;

		private readonly MyRequestsAdapter adapter;

		private RecyclerView myRequestsList;

		public MyRequestsFragment() : base()
		{
            this.presenter = new MyRequestsPresenter(this);

			this.adapter = new MyRequestsAdapter();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_support_my_requests, container, false);
			this.Title = TK.Support.MyZendeskRequests.Translate();

			myRequestsList = view.FindViewById<RecyclerView>(Resource.Id.support_my_requests_list);
			myRequestsList.AddItemDecoration(new DividerItemDecoration(myRequestsList.Context, DividerItemDecoration.Vertical));
			myRequestsList.SetLayoutManager(new LinearLayoutManager(view.Context));
			myRequestsList.SetAdapter(this.adapter);
			// Subscribed each time the view is created, removed in OnPause and re-added in OnResume,
			// so handlers do not pile up across view recreation.
			this.adapter.OnTicketSelected += OnTicketSelected;

			return view;
		}

		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

            await this.presenter.Populate();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Remove-then-add leaves exactly one subscription whatever came before, because
            // removing an absent handler does nothing. After OnCreateView added one, this still
            // leaves one, not two; after OnPause removed it, this restores it.
            this.adapter.OnTicketSelected -= OnTicketSelected;
            this.adapter.OnTicketSelected += OnTicketSelected;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Detaching here means taps on a paused screen reach no presenter.
            this.adapter.OnTicketSelected -= OnTicketSelected;
        }

        public void OnRefreshView(List<ZendeskTicket> tickets)
        {
			// The list is copied, so later changes to the caller's list do not reach the adapter
			// until the next refresh.
			this.adapter.Tickets = new List<ZendeskTicket>(tickets);
            this.adapter.NotifyDataSetChanged();
        }

        public void OnNavigateToTicketDetails()
        {
            // A new TicketDetailsFragment is pushed, with no ticket passed in here.
            this.NavigationService.NavigateTo(new TicketDetailsFragment(), false);
        }

        public void OnNoInternetMessage(XString title, XString message)
        {
            // Returns quietly when the fragment has no Context to show the alert in.
            var context = this.Context;
            if (context == null)
            {
                return;
            }

            this.Context.ShowAlert(title, message);
        }

        private void OnTicketSelected(ZendeskTicket ticket)
        {
            this.presenter.TicketTapped(ticket);
        }
	}
}
