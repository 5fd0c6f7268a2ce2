/*
 * Single table row for every measurement kind, implementing each measurement interface so one
 * shape can be stored for all of them. Id is the primary key. RouteId, PointId and Synced are
 * indexed so rows can be found per route, per point and by upload state. Properties marked Ignore
 * (Answers, Spectrum, TimeWaveForm) are not columns, so they come back empty when a row is loaded.
 */
using BrilaNor.Core.Models.Enums;
using Sensor.Sensors.QuickCollectShared;
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.Measurement)]
    public class SQLiteMeasurement : IMeasurement, IBraretoMeasurement, ISingleChoiceMeasurement, IMultiChoiceMeasurement, IComplianceMeasurement, INumericValueMeasurement, ISignatureMeasurement
    {
        [PrimaryKey]
        public string? Id { get; set; }

        [Indexed]
        public string RouteId { get; set; }

        [Indexed]
        public string PointId { get; set; }

        [Indexed]
        public bool Synced { get; set; }

        public string? SensorSerialNumber { get; set; }
        public bool ExternalSensorUsed { get; set; }

        public DateTime? SyncedTimestamp { get; set; }

        public MeasurementType Type { get; set; }

        /// <summary>
        /// Stored under the column name MeasurementTimeStamp, not TimeStamp.
        /// </summary>
        [Column("MeasurementTimeStamp")]
        public DateTimeOffset TimeStamp { get; set; }

        public AlarmStatus MeasurementAlarmStatus { get; set; }

        public bool SkipUpload { get; set; }

        public string Answer { get; set; }

        /// <summary>
        /// Not persisted; only the single Answer string is stored.
        /// </summary>
        [Ignore]
        public string[] Answers { get; set; }

        public string ComplianceStatus { get; set; }

        public string NodeID { get; set; }

        public double Value { get; set; }

        public string Unit { get; set; }

        public double SpeedRPM { get; set; }

        [Ignore]
        public List<SensorDataValuePair> Spectrum { get; set; }

        public double Overall { get; set; }

        [Ignore]
        public List<SensorDataValuePair> TimeWaveForm { get; set; }
    }
}
