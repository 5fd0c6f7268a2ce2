/*
 * Adds sensor serial, external-sensor flag, type, alarm status and a skip-upload flag to the base
 * measurement fields.
 */
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Models
{
    /// <summary>
    /// Time Waveform Measurement
    /// </summary>
    public interface IMeasurement : IBraretoMeasurement
    {
        string? SensorSerialNumber { get; set; }

        bool ExternalSensorUsed { get; set; }

        MeasurementType Type { get; set; }

        AlarmStatus MeasurementAlarmStatus { get; set; }

        bool SkipUpload { get; set; }
    }
}
