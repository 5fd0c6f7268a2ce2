/*
 * RouteSlim holds a route's identity, dates and flags; Route adds progress, finish time and
 * status, and derives sync and completion state. GetBraretoRouteStatus turns Progress into one of
 * the status strings from RouteStatusUtil.
 */
using System;

namespace BrilaNor.Core.Models;

public class RouteSlim
{
    public string Id { get; set; }
    public string Name { get; set; }
    public long DueDate { get; set; }
    public bool IsNew { get; set; }
    public bool IsForceCompleted { get; set; }
    public bool IsLocallyCreated { get; set; }
    public long Created { get; set; }
    public string TemplateId { get; set; }
    public DateTime SyncedAt { get; set; }
    public bool IsAdHoc { get; set; }
}

public class Route : RouteSlim
{
    public double Progress { get; set; }
    public DateTime FinishedAt { get; set; }
    public RouteStatus Status { get; set; }
    
    /// <summary>
    /// An unset SyncedAt keeps its default of DateTime.MinValue, which counts as not synced.
    /// </summary>
    public bool IsSynced => SyncedAt != DateTime.MinValue;
    /// <summary>
    /// A route counts as completed once it is force-completed or synced, whatever its Progress.
    /// </summary>
    public bool IsCompleted => IsForceCompleted || IsSynced;

    /// <summary>
    /// Progress of exactly 0.0 gives "MISSED", a value below 1.0 gives "PARTIALLY_COMPLETED" (0.5
    /// does, and so does any negative value), and 1.0 or more gives "COMPLETED". The Status
    /// property is not consulted.
    /// </summary>
    public string GetBraretoRouteStatus()
    {
        string braretoRouteStatus;

        if (Progress == 0.0)
        {
            braretoRouteStatus = RouteStatusUtil.ToString(RouteStatus.Missed);
        }
        else if (Progress < 1.0)
        {
            braretoRouteStatus = RouteStatusUtil.ToString(RouteStatus.PartiallyCompleted);
        }
        else
        {
            braretoRouteStatus = RouteStatusUtil.ToString(RouteStatus.Completed);
        }

        return braretoRouteStatus;
    }
}
