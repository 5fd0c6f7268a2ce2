/*
 * Shows a titled developer message and takes onDismiss for when it closes.
 */
namespace BrilaNor.Core.Presenters;
using System;

public interface IDeveloperMessageView
{
    void ShowDeveloperMessage(string title, string message, Action onDismiss);
}
