/*
 * Declares a single Init entry point for the Zendesk outbox worker.
 */
namespace BrilaNor.Core.Zendesk
{
    public interface IZendeskOutboxWorker
    {
        void Init();
    }
}
