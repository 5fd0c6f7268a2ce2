/*
 * Carries a single ticket object as the implementation of the ticket details payload interface.
 */
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Models;

public class TicketDetailsPayload : ITicketDetailsPayload
{
    public ZendeskTicket Ticket { get; set; }
}
