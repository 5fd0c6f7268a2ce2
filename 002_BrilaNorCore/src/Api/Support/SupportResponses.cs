using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Api.Support
{
    /// <summary>
    /// The ticket a new request created.
    /// </summary>
    public class CreateTicketResponse
    {
        public ZendeskTicket Ticket { get; set; }
    }

    /// <summary>
    /// Result of uploading a ticket attachment.
    /// </summary>
    public class UploadAttachment
    {
        public string Token { get; set; }
    }

    /// <summary>
    /// A reply added to an existing request.
    /// </summary>
    public class PostCommentRequest
    {
        public string Comment { get; set; }
        public List<string> Uploads { get; set; }
    }

    /// <summary>
    /// One comment of a request, as the help desk sends it; HtmlBody is the formatted text.
    /// </summary>
    public class TicketComment
    {
        [JsonPropertyName("html_body")]
        public string HtmlBody { get; set; }

        [JsonPropertyName("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        public List<TicketCommentAttachment>? Attachments { get; set; }
    }

    public class TicketCommentAttachment
    {
        [JsonPropertyName("file_name")]
        public string FileName { get; set; }

        [JsonPropertyName("content_url")]
        public string ContentUrl { get; set; }
    }
}
