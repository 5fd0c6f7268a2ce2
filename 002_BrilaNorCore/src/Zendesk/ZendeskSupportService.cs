/*
 * Turns a request into API calls: attachments are read from disk and uploaded one by one, then the
 * ticket is created or a comment is posted. SubmitOrOutbox is the entry point that decides between
 * sending now and queueing. SubmitSupportTicket and UpdateRequest send directly and let exceptions
 * escape, which is how the outbox worker knows to keep an item queued.
 */
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Services;
using Foundation;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// Sends requests and replies through the support API, each attachment uploaded first. Without
    /// a network a request waits in the outbox, which ZendeskOutboxWorker sends later.
    /// </summary>
    public class ZendeskSupportService : IZendeskSupportService
    {
        private readonly ISupportApi supportApi;
        private readonly INetwork network;
        private readonly ZendeskOutbox outbox;
        private readonly ILogger logger;

        public ZendeskSupportService(ISupportApi supportApi, INetwork network, ZendeskOutbox outbox, ILogger logger)
        {
            this.supportApi = supportApi;
            this.network = network;
            this.outbox = outbox;
            this.logger = logger;
        }

        public async Task<ZendeskResponse?> SubmitSupportTicket(ZenDeskSupportTicketRequest request)
        {
            await UploadAttachments(request);
            var created = await supportApi.CreateRequest(request);
            // Success depends only on the API returning a ticket; a null response gives Success
            // false with a null ResultingTicket.
            return new ZendeskResponse { Success = created?.Ticket != null, ResultingTicket = created };
        }

        public async Task<UpdateZendeskTicketResponse> UpdateRequest(long ticketId, ZenDeskSupportTicketRequest request)
        {
            var uploads = await UploadAttachments(request);
            // The comment carries the upload tokens in the order the attachments were listed.
            await supportApi.PostRequestComment(ticketId, new PostCommentRequest { Comment = request.Comment, Uploads = uploads });
            return new UpdateZendeskTicketResponse();
        }

        public async Task<ZendeskResponse?> SubmitOrOutbox(ZendeskRequestType requestType, long ticketId, ZenDeskSupportTicketRequest request)
        {
            // Offline, the request is queued with its type and ticket id so the worker can later
            // replay the same call.
            if (!network.IsConnected)
            {
                outbox.Add(new ZendeskOutboxItem { RequestType = requestType, TicketId = ticketId, Request = request });
                // Success false here means queued, not rejected.
                return new ZendeskResponse { Success = false };
            }

            try
            {
                if (requestType == ZendeskRequestType.Reply)
                {
                    await UpdateRequest(ticketId, request);
                    // A reply has no ticket to return, so only Success is set.
                    return new ZendeskResponse { Success = true };
                }
                return await SubmitSupportTicket(request);
            }
            catch (Exception e)
            {
                logger.Error(e, "Could not send support request");
                return new ZendeskResponse { Success = false };
            }
        }

        /// <summary>
        /// The upload tokens; the file name is the attachment's own, else the file's.
        /// </summary>
        private async Task<List<string>> UploadAttachments(ZenDeskSupportTicketRequest request)
        {
            var tokens = new List<string>();
            // A null attachment list uploads nothing and gives an empty token list.
            foreach (var attachment in request.Attachments ?? new List<ZendeskAttachment>())
            {
                var data = await File.ReadAllBytesAsync(attachment.FilePath);
                // A file that can't be read throws and stops the whole send before the ticket or
                // comment call is made.
                var upload = await supportApi.UploadFile(attachment.Filename ?? Path.GetFileName(attachment.FilePath), data, attachment.ContentType);
                // A null upload result adds a null token instead of skipping the entry, so there
                // is one token per attachment.
                tokens.Add(upload?.Token);
            }
            return tokens;
        }
    }
}
