using System.Collections.Generic;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// A new request or a reply; Subject is set for new requests only.
    /// </summary>
    public class ZenDeskSupportTicketRequest
    {
        public string Subject { get; set; }
        public string Comment { get; set; }
        public List<ZendeskAttachment> Attachments { get; set; }
        public ZendeskCustomField[] CustomFields { get; set; }
    }

    /// <summary>
    /// A file to upload with a request; Filename is null for files the user picked.
    /// </summary>
    public class ZendeskAttachment
    {
        public string FilePath { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
    }
}
