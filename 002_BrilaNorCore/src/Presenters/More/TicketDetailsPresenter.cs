/*
 * Shows one support ticket. The constructor sets the title from the payload's ticket subject, and
 * Populate fetches the ticket's comments from the support API and renders them as HTML.
 * UpdateRequestTapped prepares a reply: it marks the create-ticket payload as a reply and gives it
 * a clone of the ticket before the view moves on. HTTP failures while fetching are logged and
 * reported to the view, and then no HTML is passed on.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Presenters.More;

public class TicketDetailsPresenter
{
    private readonly ITicketDetailsView view;
    private readonly ITicketDetailsPayload payload;
    private readonly ICreateTicketPayload createTicketPayload;
    private readonly ILogger logger;
    private readonly ISupportApi supportApi;
    private readonly ITranslationProvider translationProvider;

    /// <summary>
    /// Resolves every dependency from the container and delegates to the full constructor.
    /// </summary>
    public TicketDetailsPresenter(ITicketDetailsView view)
        : this(
            view,
            CoreIocContainer.Resolve<ITicketDetailsPayload>(),
            CoreIocContainer.Resolve<ICreateTicketPayload>(),
            CoreIocContainer.Resolve<ILogger>(),
            CoreIocContainer.Resolve<ISupportApi>(),
            CoreIocContainer.Resolve<ITranslationProvider>())
    {
    }

    [ExcludeFromCodeCoverage]
    public TicketDetailsPresenter(
        ITicketDetailsView view,
        ITicketDetailsPayload payload,
        ICreateTicketPayload createTicketPayload,
        ILogger logger,
        ISupportApi supportApi,
        ITranslationProvider translationProvider)
    {
        this.view = view;
        this.payload = payload;
        this.createTicketPayload = createTicketPayload;
        this.logger = logger;
        this.supportApi = supportApi;
        this.translationProvider = translationProvider;
        // The payload's ticket must already be set when the presenter is built, because its
        // subject is read here.
        this.view.OnSetTitle(payload.Ticket.Subject);
    }

    public void InitView()
    {
        this.view.SetAutomationIds("TicketDetails.button_update_request");
    }

    public async Task Populate()
    {
        var htmlDoc = await this.GetCommentsHTML(this.payload.Ticket);
        // An empty document means the fetch failed and the error was already shown, so nothing is
        // rendered.
        if (!string.IsNullOrEmpty(htmlDoc))
        {
            this.view.OnHtmlReceived(htmlDoc);
        }
    }

    public void UpdateRequestTapped()
    {
        this.createTicketPayload.RequestType = ZendeskRequestType.Reply;
        // The reply payload gets a clone of the ticket, not the payload's own instance.
        this.createTicketPayload.Ticket = payload.Ticket.Clone();
        view.OnUpdateRequest();
    }

    private async Task<string> GetCommentsHTML(ZendeskTicket ticket)
    {
        try
        {
            var comments = await supportApi.GetRequestComments(ticket.Id);
            return ZendeskHtmlComposer.ComposeHtml(comments, translationProvider, true);
        }
        catch (HttpRequestException e)
        {
            // Only HttpRequestException is caught here. Any other exception propagates to the code
            // awaiting Populate.
            logger.Error($"Could not fetch ticket: {ticket.Id}.\n\nMessage: {e.Message}");
            view.OnShowFailedToGetTicket(TK.Support.CouldNotFetchTicket);
        }

        return string.Empty;
    }
}
