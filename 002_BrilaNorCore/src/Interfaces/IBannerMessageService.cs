using System.Collections.Generic;

namespace BrilaNor.Core.Interfaces
{
    /// <summary>
    /// Keeps banner messages addressed by id and a set of listeners. It can show a message, remove
    /// one, many or all messages, add or remove listeners, and return the current message.
    /// </summary>
    public interface IBannerMessageService
    {
        void AddListener(IBannerMessageListener listener);
        void RemoveListener(IBannerMessageListener listener);
        void RemoveAllListeners();
        void ShowBanner(BannerMessage message);
        void RemoveMessage(string id);
        void RemoveMessages(IEnumerable<string> ids);
        void RemoveAllMessages();
        BannerMessage GetCurrentMessage();
    }
}
