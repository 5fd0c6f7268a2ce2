/*
 * Support-desk contract: list the user's requests, upload an attachment from raw bytes with its
 * content type, create a ticket, read and post comments on a request by its numeric id, and list
 * help-center articles and sections. Every call that returns a result may yield null, so callers
 * must handle it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Api.Support
{
    public interface ISupportApi
    {
        Task<List<ZendeskTicket>?>GetMyRequests();
        Task<UploadAttachment?> UploadFile(string filename, byte[] data, string contentType);
        Task<CreateTicketResponse?> CreateRequest(ZenDeskSupportTicketRequest request);
        Task PostRequestComment(long requestId, PostCommentRequest request);
        Task<List<TicketComment>?> GetRequestComments(long requestId);
        Task<List<KnowledgeArticle>?> GetHelpCenterArticles();
        Task<List<Section>?> GetHelpCenterSections();
    }
}
