/*
 * Holds a ticket request's type, success flag and ticket, with Clear to reset them.
 */
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Models
{
    public interface ICreateTicketPayload
    {
        ZendeskRequestType RequestType { get; set; }
        bool RequestSucceeded { get; set; }
        ZendeskTicket? Ticket { get; set; }

        void Clear();
    }
}
