/*
 * Holds a ticket as read from JSON, with created_at mapped onto CreatedDate.
 */
using System;
using System.Text.Json.Serialization;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// A support request of the user.
    /// </summary>
    public class ZendeskTicket
    {
        public long Id { get; set; }
        public string Subject { get; set; }
        public string Status { get; set; }

        [JsonPropertyName("created_at")]
        public DateTimeOffset CreatedDate { get; set; }

        /// <summary>
        /// Every property is a value type or a string, so this shallow copy can be changed without
        /// affecting the original.
        /// </summary>
        public ZendeskTicket Clone() => (ZendeskTicket)MemberwiseClone();
    }
}
