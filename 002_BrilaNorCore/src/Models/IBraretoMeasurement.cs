/*
 * Common measurement fields: id, optional route, point, sync flag with optional sync time, and an
 * offset-aware timestamp.
 */
using System;

namespace BrilaNor.Core.Models
{
    public interface IBraretoMeasurement
    {
        string Id { get; set; }

        string? RouteId { get; set; }

        string PointId { get; set; }

        bool Synced { get; set; }
        DateTime? SyncedTimestamp { get; set; }
        DateTimeOffset TimeStamp { get; set; }
    }
}
