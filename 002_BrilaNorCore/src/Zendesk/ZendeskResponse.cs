using BrilaNor.Core.Api.Support;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// Outcome of sending a request; ResultingTicket is set for a new request that succeeded.
    /// </summary>
    public class ZendeskResponse
    {
        public bool Success { get; set; }
        public CreateTicketResponse ResultingTicket { get; set; }
    }

    public class UpdateZendeskTicketResponse
    {
    }
}
