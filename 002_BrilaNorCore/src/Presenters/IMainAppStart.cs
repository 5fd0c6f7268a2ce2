/*
 * Tracks whether the main app has started and is enabled, with callbacks for start and enable
 * changes and a reset for the started flag.
 */
namespace BrilaNor.Core.Presenters;
using System;

public interface IMainAppStart
{
    Action OnStarted { get; set; }
    Action<bool> OnEnabled { get; set; }
    bool IsStarted { get; }
    bool IsEnabled { get; }

    void SetStarted();
    void SetEnabled(bool enabled);
    void ResetStarted();
}
