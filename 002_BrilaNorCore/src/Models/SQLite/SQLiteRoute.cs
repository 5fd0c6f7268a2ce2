/*
 * Row for a route, converting to and from Route and RouteSlim. The template id is stored as
 * ExternalTaskID. Progress, status and finish time are not columns, so BusinessObject takes them
 * from the caller.
 */
using System;
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.Route)]
    public class SQLiteRoute
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        [Indexed]
        public string? ExternalTaskID { get; set; }

        public long DueDate { get; set; }

        [Indexed]
        public DateTime SyncedAt { get; set; }

        /// <summary>
        /// Stored in column FinishedAt; DateTime.MinValue means not force-completed.
        /// </summary>
        [Column("FinishedAt")]
        public DateTime ForceCompletedAt { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Stored in column IsCompleted.
        /// </summary>
        [Column("IsCompleted")]
        public bool IsForceCompleted { get; set; } = false;

        public bool IsNew { get; set; }

        public bool IsLocallyCreated { get; set; } = false;

        /// <summary>
        /// Ticks; the default DateTime.MinValue.Ticks is 0.
        /// </summary>
        public long Created { get; set; } = DateTime.MinValue.Ticks;

        [Indexed]
        public bool IsAdHoc { get; set; } = false;

        [Indexed]
        public bool IsSaved { get; set; } = false;

        /// <summary>
        /// Nullable arguments override the route's values when given. For example, isNew null keeps
        /// route.IsNew, while isNew true stores true. ForceCompletedAt has no fallback to the
        /// route: null stores DateTime.MinValue. IsSaved is not set and keeps false.
        /// </summary>
        public static SQLiteRoute FromBusinessObject(Route route, bool? isNew = null, bool? isForceCompleted = null, DateTime? forceCompletedAt = null)
        {
            return new SQLiteRoute
            {
                Id = route.Id,
                Created = route.Created,
                DueDate = route.DueDate,
                ExternalTaskID = route.TemplateId,
                IsForceCompleted = isForceCompleted ?? route.IsForceCompleted,
                ForceCompletedAt = forceCompletedAt ?? DateTime.MinValue,
                IsLocallyCreated = route.IsLocallyCreated,
                IsNew = isNew ?? route.IsNew,
                Name = route.Name,
                SyncedAt = route.SyncedAt,
                IsAdHoc = route.IsAdHoc
            };
        }

        /// <summary>
        /// Omits force-completion time, progress, status and IsSaved.
        /// </summary>
        public RouteSlim SlimBusinessObject()
        {
            return new RouteSlim
            {
                Id = Id,
                Name = Name,
                Created = Created,
                DueDate = DueDate,
                TemplateId = ExternalTaskID,
                IsForceCompleted = IsForceCompleted,
                IsLocallyCreated = IsLocallyCreated,
                IsNew = IsNew,
                SyncedAt = SyncedAt,
                IsAdHoc = IsAdHoc
            };
        }

        /// <summary>
        /// finshedAt fills FinishedAt; the stored ForceCompletedAt is not used here.
        /// </summary>
        public Route BusinessObject(double progress, RouteStatus status, DateTime finshedAt)
        {
            return new Route()
            {
                Id = this.Id,
                Name = this.Name,
                Created = this.Created,
                DueDate = this.DueDate,
                TemplateId = this.ExternalTaskID,
                IsForceCompleted = this.IsForceCompleted,
                IsLocallyCreated = this.IsLocallyCreated,
                IsNew = this.IsNew,
                SyncedAt = this.SyncedAt,
                Progress = progress,
                Status = status,
                FinishedAt = finshedAt,
                IsAdHoc = this.IsAdHoc
            }; ;
        }
    }
}
