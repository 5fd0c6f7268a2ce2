/*
 * Turns a route model into a display-ready row. The status text, date text and date colour are
 * chosen by the same order of cases: synced and completed, completed, overdue, pending. Progress
 * and Disabled can be changed later; everything else is fixed at construction.
 */
using System.Drawing;
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters;

public class RouteViewModel
{
    public string Id { get; }
    public string Name { get; }
    public bool IsNew { get; }
    public bool IsCompleted { get; }
    public bool IsLocallyCreated { get; }
    public string TemplateId { get; }
    public double Progress { get; set; }
    public bool Disabled { get; set; }
    public XString Status { get; }
    public string DueDateText { get; }
    public Color DueDateTextColor { get; }

    public RouteViewModel()
    {
    }

    public RouteViewModel(Models.Route route)
    {
        Id = route.Id;
        Name = route.Name;
        DueDateText = GetDueDateText(route);
        DueDateTextColor = IsOverdue(route) ? Colors.Danger600 : Colors.TextBlack;
        IsNew = route.IsNew;
        Status = GetStatus(route);
        TemplateId = route.TemplateId;
        Progress = route.Progress;
        IsCompleted = route.IsCompleted;
        IsLocallyCreated = route.IsLocallyCreated;
    }

    /// <summary>
    /// Order matters: a synced route that is also completed reports Synced, not Finished. A route
    /// is checked for being overdue only when it is not completed.
    /// </summary>
    private static XString GetStatus(Models.Route route)
    {
        if (route.IsSynced && route.IsCompleted) return TK.Routes.Synced;
        if (route.IsCompleted) return TK.Routes.Finished;
        if (IsOverdue(route)) return TK.Routes.Overdue;
                
        return TK.Routes.DueBy;
    }

    /// <summary>
    /// Shows the sync time, the finish time or the due date, following the same order as GetStatus.
    /// </summary>
    private static string GetDueDateText(Models.Route route)
    {
        if (route.IsSynced && route.IsCompleted) return route.SyncedAt.ToLocalTime().ToBrilaNorDateFormat();
        if (route.IsCompleted) return route.FinishedAt.ToLocalTime().ToBrilaNorDateFormat();
        return GetLocalDueDate(route).ToBrilaNorDateFormat();
    }

    /// <summary>
    /// DueDate is in Unix milliseconds. It is converted to local time and then cut to the calendar
    /// day, so 23:30 UTC becomes the next day's date in a UTC+2 zone.
    /// </summary>
    private static DateTime GetLocalDueDate(Models.Route route)
    {
        var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(route.DueDate);
        dateTimeOffset = dateTimeOffset.ToLocalTime();

        return dateTimeOffset.Date;
    }

    /// <summary>
    /// Compared by day: a route due today is not overdue; it becomes overdue from tomorrow.
    /// </summary>
    private static bool IsOverdue(Models.Route route)
    {
        return !route.IsCompleted && GetLocalDueDate(route) < DateTime.Now.Date;
    }
}
