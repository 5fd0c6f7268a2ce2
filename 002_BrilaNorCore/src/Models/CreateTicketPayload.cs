/*
 * Holds the state of one ticket request: its type, whether it succeeded, and the ticket. Clear
 * resets it to a new request with no ticket.
 */
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Models;

public class CreateTicketPayload : ICreateTicketPayload
{
    public ZendeskRequestType RequestType { get; set; }

    public bool RequestSucceeded { get; set; }

    public ZendeskTicket Ticket{ get; set; }
    
    public void Clear()
    {
        RequestType = ZendeskRequestType.NewRequest;
        RequestSucceeded = false;
        Ticket = null;
    }
}
