using System.Collections.Generic;
using System.Net;
using System.Text;
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// Builds the page that shows the comments of a request, oldest first.
    /// </summary>
    public static class ZendeskHtmlComposer
    {
        /// <summary>
        /// Each comment shows its date and text, and with includeAttachments a list of links to
        /// its attachments. No comments give an empty string.
        /// </summary>
        public static string ComposeHtml(List<TicketComment>? comments, ITranslationProvider translationProvider, bool includeAttachments)
        {
            if (comments == null || comments.Count == 0)
            {
                return string.Empty;
            }

            var html = new StringBuilder("<html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"></head><body>");
            foreach (var comment in comments)
            {
                html.Append("<div><p><small>").Append(WebUtility.HtmlEncode(comment.CreatedAt.ToBrilaNorDateFormat())).Append("</small></p>");
                html.Append(comment.HtmlBody);

                if (includeAttachments && comment.Attachments?.Count > 0)
                {
                    html.Append("<p><b>").Append(WebUtility.HtmlEncode(translationProvider.Translate(TK.Support.Attachments))).Append("</b></p><ul>");
                    foreach (var attachment in comment.Attachments)
                    {
                        html.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(attachment.ContentUrl)).Append("\">")
                            .Append(WebUtility.HtmlEncode(attachment.FileName)).Append("</a></li>");
                    }
                    html.Append("</ul>");
                }

                html.Append("</div><hr/>");
            }

            return html.Append("</body></html>").ToString();
        }
    }
}
