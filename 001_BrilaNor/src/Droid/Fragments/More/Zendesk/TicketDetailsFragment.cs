/*
 * Shows one support ticket as HTML in a WebView and offers a button for updating the request. The
 * presenter is set up once the views exist, and it loads the ticket after the view is created. It
 * then reports back through the callbacks, sending HTML, a title, a failure message or a
 * navigation request.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.Droid;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
    public class TicketDetailsFragment : BaseFragment, ITicketDetailsView
    {
        private readonly TicketDetailsPresenter presenter;
        private WebView ticketsWebView;
        private Button updateRequestsButton;

        public TicketDetailsFragment() : base()
        {
            presenter = new TicketDetailsPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_zendesk_ticket_details, container, false);
            ticketsWebView = view.FindViewById<WebView>(Resource.Id.ticketsWebView);
            updateRequestsButton = view.FindViewById<Button>(Resource.Id.updateRequestsButton);
            // The click is only forwarded to the presenter. Navigation happens when the presenter
            // calls OnUpdateRequest.
            updateRequestsButton.Click += (sender, args) => presenter.UpdateRequestTapped();

            // This runs after both views are looked up, so any callback the presenter makes during
            // setup can reach them.
            presenter.InitView();

            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Loading is started only after the view exists, because OnHtmlReceived writes into
            // the WebView.
            await presenter.Populate();
        }

        public void OnHtmlReceived(string html)
        {
            // The HTML is rendered as UTF-8 with no base URL or history URL.
            ticketsWebView.LoadDataWithBaseURL(null, html, "text/html", "utf-8", null);
        }

        public void OnShowFailedToGetTicket(XString message)
        {
            // When the fragment is detached and Context is null, no alert is shown.
            Context?.ShowAlert(TK.Empty, message, null, null, true);
        }

        public void OnSetTitle(string title)
        {
            Title = title;
        }

        public void OnUpdateRequest()
        {
            NavigationService.NavigateTo(new CreateTicketFragment(), false);
        }

        public void SetAutomationIds(string updateRequestButtonId)
        {
            updateRequestsButton.ContentDescription = updateRequestButtonId;
        }
    }
}
