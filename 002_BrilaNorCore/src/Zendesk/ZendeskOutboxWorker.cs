/*
 * Drains the outbox. Init subscribes to connectivity changes and starts one pass at once. Each
 * pass is guarded by a single-slot semaphore and sends the queued items in file order through the
 * support service. An item is removed only after its send returns.
 */
using BrilaNor.Core.Services;
using Foundation;
using Microsoft.Maui.Networking;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// Sends the outbox's requests in order at start and whenever Internet access returns; a
    /// request stays queued until it is sent.
    /// </summary>
    public class ZendeskOutboxWorker : IZendeskOutboxWorker
    {
        private readonly ZendeskOutbox outbox;
        private readonly IZendeskSupportService supportService;
        private readonly INetwork network;
        private readonly ILogger logger;
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public ZendeskOutboxWorker(ZendeskOutbox outbox, IZendeskSupportService supportService, INetwork network, ILogger logger)
        {
            this.outbox = outbox;
            this.supportService = supportService;
            this.network = network;
            this.logger = logger;
        }

        public void Init()
        {
            // Each call to Init adds another handler.
            Connectivity.ConnectivityChanged += async (sender, args) =>
            {
                if (args.NetworkAccess == NetworkAccess.Internet)
                {
                    await SendQueued();
                }
            };
            // Not awaited; a failure inside the pass is caught and logged in SendQueued.
            _ = SendQueued();
        }

        private async Task SendQueued()
        {
            // One pass at a time.
            if (!await sending.WaitAsync(0))
            {
                // A trigger that arrives while a pass runs is dropped, not held; items added
                // meanwhile wait for the next Internet event or start.
                return;
            }

            try
            {
                // The list is read once, so items added during the pass are not sent in it.
                foreach (var item in outbox.Items())
                {
                    if (!network.IsConnected)
                    {
                        // Losing the network mid-pass leaves the remaining items queued for the
                        // next pass.
                        return;
                    }

                    if (item.RequestType == ZendeskRequestType.Reply)
                    {
                        await supportService.UpdateRequest(item.TicketId, item.Request);
                    }
                    else
                    {
                        await supportService.SubmitSupportTicket(item.Request);
                    }
                    // Removal comes only after the send returned, so a send that throws keeps its
                    // item.
                    outbox.Remove(item.Id);
                }
            }
            catch (Exception e)
            {
                // The first failure ends the pass; that item and every later one stay queued in
                // their order.
                logger.Error(e, "Could not send a queued support request");
            }
            finally
            {
                sending.Release();
            }
        }
    }
}
