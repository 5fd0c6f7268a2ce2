/*
 * Declares Zendesk ticket submission and update, and a combined call that takes a
 * ZendeskRequestType and ticket id and may return null.
 */
namespace BrilaNor.Core.Zendesk
{
    public enum ZendeskRequestType { NewRequest, Reply }

    public interface IZendeskSupportService
    {
        Task<ZendeskResponse?> SubmitSupportTicket(ZenDeskSupportTicketRequest request);

        Task<UpdateZendeskTicketResponse> UpdateRequest(long ticketId, ZenDeskSupportTicketRequest request);

        Task<ZendeskResponse?> SubmitOrOutbox(ZendeskRequestType requestType, long ticketId, ZenDeskSupportTicketRequest request);
    }
}
