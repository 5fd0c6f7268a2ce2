/*
 * Tracks whether the main app has started and whether it is enabled, with optional callbacks.
 * OnStarted fires only when the app moves from not started to started. OnEnabled fires on every
 * SetEnabled call, even when the value does not change.
 */
namespace BrilaNor.Core.Presenters;

public interface IMainAppStart
{
    Action? OnStarted { get; set; }
    bool IsStarted { get; }
    Action<bool>? OnEnabled { get; set; }
    bool IsEnabled { get; }
    void SetStarted();
    void SetEnabled(bool enabled);
    void ResetStarted();
}

public class MainAppStart : IMainAppStart
{
    public Action? OnStarted { get; set; }
    public bool IsStarted { get; private set; }

    public Action<bool>? OnEnabled { get; set; }
    public bool IsEnabled { get; private set; }

    public void SetStarted()
    {
        if (IsStarted)
        {
            return;
        }

        IsStarted = true;
        OnStarted?.Invoke();
    }

    public void SetEnabled(bool enabled)
    {
        IsEnabled = enabled;
        OnEnabled?.Invoke(enabled);
    }

    public void ResetStarted()
    {
        // No callback fires here, so listeners keep their last seen state until the next
        // SetStarted or SetEnabled.
        IsStarted = false;
        IsEnabled = false;
    }
}
