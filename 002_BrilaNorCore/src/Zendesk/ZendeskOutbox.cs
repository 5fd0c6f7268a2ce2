/*
 * Keeps the queue as a JSON list on disk and holds no copy in memory, so every call goes to the
 * file: Items reads it, while Add and Remove read it, change the list and rewrite the whole file.
 */
using BrilaNor.Core.Utils;
using Microsoft.Maui.Storage;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// Requests made without a network, oldest first, kept in zendesk-outbox.json in the app's data
    /// folder so they survive a restart.
    /// </summary>
    public class ZendeskOutbox
    {
        /// <summary>
        /// Serialises readers and writers of the file; Change takes it and then calls Items, which
        /// takes it again, and C# lock allows that on the same thread.
        /// </summary>
        private readonly object gate = new object();
        private readonly string filePath = Path.Combine(FileSystem.AppDataDirectory, "zendesk-outbox.json");

        public List<ZendeskOutboxItem> Items()
        {
            lock (gate)
            {
                // A missing file reads as an empty queue.
                return File.Exists(filePath) ? Json.Deserialize<List<ZendeskOutboxItem>>(File.ReadAllText(filePath)) : new List<ZendeskOutboxItem>();
            }
        }

        public void Add(ZendeskOutboxItem item) => Change(items => items.Add(item));

        /// <summary>
        /// Removing an id that is not queued leaves the list as it was but still rewrites the file.
        /// </summary>
        public void Remove(Guid id) => Change(items => items.RemoveAll(item => item.Id == id));

        private void Change(Action<List<ZendeskOutboxItem>> change)
        {
            lock (gate)
            {
                var items = Items();
                change(items);
                File.WriteAllText(filePath, Json.Serialize(items));
            }
        }
    }

    public class ZendeskOutboxItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ZendeskRequestType RequestType { get; set; }
        public long TicketId { get; set; }
        public ZenDeskSupportTicketRequest Request { get; set; }
    }
}
