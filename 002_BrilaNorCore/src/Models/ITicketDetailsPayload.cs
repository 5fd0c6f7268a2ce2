/*
 * Passes the Zendesk ticket that a ticket details screen shows.
 */
namespace BrilaNor.Core.Models;
using BrilaNor.Core.Zendesk;

public interface ITicketDetailsPayload
{
    ZendeskTicket Ticket { get; set; }
}
