/*
 * Adds nullable measurement type, alarm status and compliance status columns to the inherited
 * hierarchy node fields for a single assets view row.
 */
using BrilaNor.Core.Models.Enums;

namespace BrilaNor.Core.Models.SQLite
{
    public class AssetsViewNode : SQLiteHierarchyNodeInternal
    {
        public MeasurementType? MeasurementMeasurementType { get; set; }
        public AlarmStatus? MeasurementAlarmStatus { get; set; }
        public string MeasurementComplianceStatus { get; set; }
    }
}
