/*
 * Extension methods on IMeasurementService that turn QuickCollect sensor readings into
 * MeasurementLocationPointData wrappers for route points. A single signature reading yields a
 * one-element list. An all-in-one FFT reading is spread over the given points, choosing for each
 * point's type either the GE or velocity spectrum with its overall value, or the temperature.
 * Measurements are only created, through the service's CreateMeasurement or
 * CreateTemperatureMeasurement, which compute the alarm status. Nothing is saved here.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.Device;
using Sensor.Sensors.QuickCollectShared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrilaNor.Core.Services.Measurements {
    public static class MeasurementServiceCreateExtension {

        /// <summary>
        /// Uses the reading's latest time waveform and spectrum, and attaches the signature
        /// configuration as the data status. The point must have a MeasurementType, because reading
        /// .Value on a null type throws InvalidOperationException.
        /// </summary>
        public static async Task<List<MeasurementLocationPointData>> CreateSignatureMeasurement(
            this IMeasurementService measurementService,
            INode point, string routeId,
            ISignatureData signatureData, double speedRpm,
            IQuickCollectSensor sensor) {
            List<MeasurementLocationPointData> measurements = new List<MeasurementLocationPointData>() {
                await CreateSignatureMeasurement(measurementService, point.Id, routeId, signatureData.LatestTimeWaveForm, signatureData.LatestSpectrum, signatureData.OverallValue, speedRpm, point.MeasurementType.Value, sensor, signatureData.Configuration)
            };
            return measurements;
        }

        /// <summary>
        /// A null waveform or spectrum object is passed on to the service as a null list instead of
        /// throwing.
        /// </summary>
        private static async Task<MeasurementLocationPointData> CreateSignatureMeasurement(
            this IMeasurementService measurementService,
            string pointId, string routeId, QCTimeWaveForm twf, QuickCollectFFTSpectrum spectrum, double overallValue,
            double speedRpm, MeasurementType measurementType, IQuickCollectSensor sensor, QuickCollectDataStatus dataStatus) =>
            new MeasurementLocationPointData(await measurementService.CreateMeasurement(pointId, routeId, overallValue,
                speedRpm, measurementType, twf?.TWF, spectrum?.FFTSpectrum, sensor.Serial, sensor.IsExternalSensorUsed), dataStatus);

        /// <summary>
        /// Results follow the order of the points. Points with no type, or with a type not handled
        /// below, add nothing to the list.
        /// </summary>
        public static async Task<List<MeasurementLocationPointData>> CreateAllInOneMeasurements(
            this IMeasurementService measurementService,
            List<INode> points,
            QuickCollectFFTData data,
            string routeId, double speedRpm, IQuickCollectSensor sensor) {
            List<MeasurementLocationPointData> measurements = new List<MeasurementLocationPointData>();
            foreach (var point in points) {
                if (point.MeasurementType == null) {
                    continue;
                }

                switch (point.MeasurementType) {
                    case MeasurementType.Envelope3:
                    case MeasurementType.Velocity:
                        if (!TryGetSpectrumAndOverall(point, data, out QuickCollectFFTSpectrum spectrum, out double overall)) {
                            continue;
                        }
                        // All-in-one readings carry no time waveform. The data status is the
                        // default one created for the point's type.
                        measurements.Add(await CreateSignatureMeasurement(measurementService, point.Id, routeId, null,
                            spectrum, overall, speedRpm, point.MeasurementType.Value, sensor,
                            DefaultSensorSettingsService.CreateDefaultDataStatus(point.MeasurementType.Value)));
                        break;
                    case MeasurementType.Temperature:
                        // Temperature is added only when the sensor reports that no external
                        // sensor was used; otherwise the point adds nothing.
                        if (!sensor.IsExternalSensorUsed) {
                            measurements.Add(await CreateWithTemperatureMeasurement(measurementService, point.Id, routeId, data.Temperature, sensor.Serial));
                        }
                        break;
                }
            }

            return measurements;
        }

        /// <summary>
        /// Temperature entries carry a null data status.
        /// </summary>
        private static async Task<MeasurementLocationPointData> CreateWithTemperatureMeasurement(this IMeasurementService measurementService, string pointId, string routeId, double temperatureValue, string sensorSerialNumber) =>
            new MeasurementLocationPointData(await measurementService.CreateTemperatureMeasurement(pointId, routeId, temperatureValue, sensorSerialNumber), null);

        /// <summary>
        /// Maps Envelope3 to the GE spectrum and overall, and Velocity to the velocity ones. Any
        /// other type, including null, returns false with a null spectrum and an overall of 0.
        /// </summary>
        private static bool TryGetSpectrumAndOverall(INode node, QuickCollectFFTData data,
            out QuickCollectFFTSpectrum spectrum, out double overall) {
            switch (node.MeasurementType) {
                case MeasurementType.Envelope3: {
                        spectrum = data.GeSpectrum;
                        overall = data.OverallGe;
                        return true;
                    }
                case MeasurementType.Velocity: {
                        spectrum = data.VelocitySpectrum;
                        overall = data.OverallVelocity;
                        return true;
                    }
            }
            spectrum = null;
            overall = 0;
            return false;
        }
    }
}
