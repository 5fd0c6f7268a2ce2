/*
 * Handles the create-ticket action on the empty requests screen. The create-ticket payload is
 * cleared before the view navigates, so the new ticket starts without values left in the payload.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters.More;

public class NoRequestsPresenter
{
    private readonly INoRequestsView view;
    private readonly ICreateTicketPayload createTicketPayload;

    public NoRequestsPresenter(INoRequestsView view)
        : this(view, CoreIocContainer.Resolve<ICreateTicketPayload>())
    {
    }

    public NoRequestsPresenter(INoRequestsView view, ICreateTicketPayload createTicketPayload)
    {
        this.view = view;
        this.createTicketPayload = createTicketPayload;
    }

    public void CreateTicketTapped()
    {
        createTicketPayload.Clear();
        this.view.OnCreateTicketTapped();
    }
}
