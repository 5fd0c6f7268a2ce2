/*
 * Pairs a measurement with the sensor data status it was collected with. A failed reading instead
 * keeps only its point id and measurement type, so it can still be recorded.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Services.Measurements {
    public class MeasurementLocationPointData {
        public IMeasurement Measurement { get; }
        public QuickCollectDataStatus DataStatus { get; }

        public bool Failed { get; set; }
        public string PointId { get; }  // Used to be able to save failed measurements
        public MeasurementType MeasurementType { get; set; } // Used to be able to save failed measurements

        public MeasurementLocationPointData(IMeasurement measurement, QuickCollectDataStatus dataStatus) {
            Measurement = measurement;
            PointId = measurement.PointId;
            DataStatus = dataStatus;
            MeasurementType = measurement.Type;
        }

        /// <summary>
        /// For failed readings, Measurement and DataStatus stay null.
        /// </summary>
        public MeasurementLocationPointData(string pointId, MeasurementType measurementType) {
            PointId = pointId;
            MeasurementType = measurementType;
        }

    }
}
