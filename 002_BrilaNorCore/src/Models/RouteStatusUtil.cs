/*
 * Two-way mapping between six upper-snake-case strings and RouteStatus values.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.Models;

public static class RouteStatusUtil
{
    private const string InProgress = "IN_PROGRESS";
    private const string Completed = "COMPLETED";
    private const string Missed = "MISSED";
    private const string PartiallyCompleted = "PARTIALLY_COMPLETED";
    private const string Received = "RECEIVED";
    private const string Sent = "SENT";

    /// <summary>
    /// Declared before the reverse map on purpose: static fields initialize in textual order, and
    /// RouteStatusReverseMapping is built from this one.
    /// </summary>
    private static readonly Dictionary<string, RouteStatus> RouteStatusMapping = new Dictionary<string, RouteStatus>()
    {
        {InProgress, RouteStatus.InProgress},
        {Completed, RouteStatus.Completed},
        {Missed, RouteStatus.Missed},
        {PartiallyCompleted, RouteStatus.PartiallyCompleted},
        {Received, RouteStatus.Received},
        {Sent, RouteStatus.Sent}
    };

    /// <summary>
    /// ToDictionary throws on a duplicate key, so each RouteStatus may appear only once in the
    /// forward map, or type initialization fails.
    /// </summary>
    private static readonly Dictionary<RouteStatus, string> RouteStatusReverseMapping = RouteStatusMapping.ToDictionary(entry => entry.Value, entry => entry.Key);
    
    public static bool TryParse(string stringValue, out RouteStatus routeStatus)
    {
        // Exact, case-sensitive lookup: "completed" fails. A null string makes Dictionary throw
        // ArgumentNullException.
        return RouteStatusMapping.TryGetValue(stringValue, out routeStatus);
    }

    public static string ToString(RouteStatus routeStatus)
    {
        // Throws KeyNotFoundException for a RouteStatus value that is not among the six mapped.
        return RouteStatusReverseMapping[routeStatus];
    }
}
