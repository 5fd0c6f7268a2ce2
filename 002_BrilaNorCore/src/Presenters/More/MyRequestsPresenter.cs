/*
 * Loads the user's support requests for the view and passes a tapped request to the details screen
 * through a payload object resolved from the container. When offline, Populate shows a no-network
 * message instead of calling the API.
 */
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Presenters.More;

public class MyRequestsPresenter
{
    private readonly IMyRequestsView view;
    private readonly ITicketDetailsPayload ticketDetailsPayload;
    private readonly INetwork network;
    private readonly ISupportApi supportApi;

    public MyRequestsPresenter(IMyRequestsView view)
        : this(view, CoreIocContainer.Resolve<ITicketDetailsPayload>(), CoreIocContainer.Resolve<INetwork>(), CoreIocContainer.Resolve<ISupportApi>())
    {
    }
    public MyRequestsPresenter(IMyRequestsView view, ITicketDetailsPayload ticketDetailsPayload, INetwork network, ISupportApi supportApi)
    {
        this.view = view;
        this.ticketDetailsPayload = ticketDetailsPayload;
        this.network = network;
        this.supportApi = supportApi;
    }

    public async Task Populate()
    {
        if (!this.network.IsConnected)
        {
            this.view.OnNoInternetMessage(TK.NoNetworkConnectionTitle, TK.Support.NoNetworkMyRequests);
            return;
        }
        // Errors from GetMyRequests are not caught here and reach the caller of Populate.
        this.view.OnRefreshView(await this.supportApi.GetMyRequests());
    }

    public void TicketTapped(ZendeskTicket ticket)
    {
        // The ticket is put in the payload before navigation is requested, so it is in place when
        // the details screen opens.
        ticketDetailsPayload.Ticket = ticket;
        this.view.OnNavigateToTicketDetails();
    }
}
