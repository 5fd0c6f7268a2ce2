/*
 * Keeps banner messages and listeners behind one lock, and tells listeners on the main thread
 * which banner to show or hide. Showing adds a message unless one with the same Id is already
 * present. Removing shows the newest remaining message by CreatedAt, or hides the banner when none
 * remain. Listener lists are copied under the lock and notified only after it is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Interfaces;

public class BannerMessageService : IBannerMessageService
{
    private readonly object messageLock = new();
    private readonly List<IBannerMessageListener> listeners = new();
    private readonly List<BannerMessage> messages = new();

    public void AddListener(IBannerMessageListener listener)
    {
        lock(messageLock)
        {
            // Each listener instance is added once; adding the same listener again is ignored.
            if (listeners.All(l => l != listener))
            {
                listeners.Add(listener);
            }
        }
    }

    public void RemoveListener(IBannerMessageListener listener)
    {
        lock(messageLock)
        {
            listeners.Remove(listener);
        }
    }

    public void RemoveAllListeners()
    {
        lock(messageLock)
        {
            listeners.Clear();
        }
    }

    public void RemoveAllMessages()
    {
        RemoveMessages(messages.Select(m => m.Id));
    }

    public void ShowBanner(BannerMessage message)
    {
        List<IBannerMessageListener> listenersCopy;
        lock(messageLock)
        {
            // don't add the banner if a banner with the same ID exists
            if (messages.Any(m => m.Id == message.Id))
            {
                return;
            }

            // Unless NoDismiss is set or an action already exists, the banner gets an OK action
            // that removes it by Id.
            if (!message.NoDismiss && message.Action == null)
            {
                message.Action = new BannerAction {
                    OnTap = () => RemoveMessage(message.Id),
                    Title = TK.OKButtonTitle,
                };
            }

            messages.Add(message);
            // The listeners are copied so that listeners can be added or removed while the
            // notification waits on the main thread.
            listenersCopy = new List<IBannerMessageListener>(listeners);
        }
        // Listeners are told about the newly added message itself.
        MainThread.BeginInvokeOnMainThread(() => listenersCopy.ForEach(l => l.OnShowBanner(message)));
    }

    public void RemoveMessage(string id)
    {
        RemoveMessagesInternal(m => m.Id == id);
    }

    public void RemoveMessages(IEnumerable<string> ids)
    {
        RemoveMessagesInternal(m => ids.Contains(m.Id));
    }

    private void RemoveMessagesInternal(Predicate<BannerMessage> predicate)
    {
        List<IBannerMessageListener> listenersCopy;
        BannerMessage currentMessage;
        lock(messageLock)
        {
            // Listeners get no notification when no message matched the predicate.
            if (messages.RemoveAll(predicate) == 0) // nothing removed
            {
                return;
            }
            listenersCopy = new List<IBannerMessageListener>(listeners);
            // The lock is reentrant, so GetCurrentMessage can take messageLock again here. Reading
            // inside the lock keeps the next message consistent with the removal.
            currentMessage = GetCurrentMessage();
        }
        if (currentMessage != null)
        {
            // show next message
            MainThread.BeginInvokeOnMainThread(() => listenersCopy.ForEach(l => l.OnShowBanner(currentMessage)));
        }
        else
        {
            // hide banner
            MainThread.BeginInvokeOnMainThread(() => listenersCopy.ForEach(l => l.OnHideBanner()));
        }
    } 

    public BannerMessage GetCurrentMessage()
    {
        lock(messageLock)
        {
            // MaxBy returns null for an empty list, and RemoveMessagesInternal then hides the
            // banner.
            return messages.MaxBy(m => m.CreatedAt);
        }
    }
}
