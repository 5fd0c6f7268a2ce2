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
    New = 6,
    Unknown = 7,
    // Progress of a route on the device, as the routes repository reports it.
    NOT_STARTED = 8,
    NOT_COMPLETE = 9,
    INCOMPLETE = 10,
    FORCE_COMPLETED = 11,
    COMPLETE = 12,
}
