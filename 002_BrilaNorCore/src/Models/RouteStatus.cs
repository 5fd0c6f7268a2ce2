namespace BrilaNor.Core.Models;

/// <summary>
/// Explicit values, so reordering must not change the stored numbers.
/// </summary>
public enum RouteStatus
{
    Completed = 0,
    InProgress = 1,
    Missed = 2,
    PartiallyCompleted = 3,
    Received = 4,
    Sent = 5,
}
