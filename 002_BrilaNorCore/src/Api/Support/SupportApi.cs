using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Models;
using BrilaNor.Core.Zendesk;
using Foundation;

namespace BrilaNor.Core.Api.Support
{
    /// <summary>
    /// Support requests and help center content under {BaseUrl}/support, in the help desk's
    /// wrapped shapes ({"requests": [...]}, {"comments": [...]} ...), unwrapped here.
    /// </summary>
    public class SupportApi : ApiBase, ISupportApi
    {
        public SupportApi(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger)
            : base(httpClientFactory, authTokenProvider, logger, false)
        { }

        private string SupportUrl => $"{BaseUrl}/support";

        public async Task<List<ZendeskTicket>?> GetMyRequests() =>
            (await Request<RequestsResponse>(HttpType.Get, $"{SupportUrl}/requests"))?.Requests;

        public async Task<UploadAttachment?> UploadFile(string filename, byte[] data, string contentType) =>
            (await Request<UploadResponse>(HttpType.Post, $"{SupportUrl}/uploads?filename={Uri.EscapeDataString(filename)}", body: data, contentType: contentType))?.Upload;

        public async Task<CreateTicketResponse?> CreateRequest(ZenDeskSupportTicketRequest request) =>
            await Request<CreateTicketResponse>(HttpType.Post, $"{SupportUrl}/requests", body: request);

        public Task PostRequestComment(long requestId, PostCommentRequest request) =>
            Request<NoResponse>(HttpType.Post, $"{SupportUrl}/requests/{requestId}/comments", body: request);

        public async Task<List<TicketComment>?> GetRequestComments(long requestId) =>
            (await Request<CommentsResponse>(HttpType.Get, $"{SupportUrl}/requests/{requestId}/comments"))?.Comments;

        public async Task<List<KnowledgeArticle>?> GetHelpCenterArticles() =>
            (await Request<KnowledgeArticlesResponse>(HttpType.Get, $"{SupportUrl}/help_center/articles"))?.Articles;

        public async Task<List<Section>?> GetHelpCenterSections() =>
            (await Request<SectionResponse>(HttpType.Get, $"{SupportUrl}/help_center/sections"))?.Sections;

        private class RequestsResponse
        {
            public List<ZendeskTicket> Requests { get; set; }
        }

        private class UploadResponse
        {
            public UploadAttachment Upload { get; set; }
        }

        private class CommentsResponse
        {
            public List<TicketComment> Comments { get; set; }
        }
    }
}
