/*
 * Builds measurement objects for route points and stores, reads or deletes them through the local
 * SQLite measurement repository. Every public save path first asks the repository whether the
 * route has any measurements yet. If it has none, a background call marks the route as in progress
 * on the server, and then the new record is added. CreateNumeric, CreateTemperatureMeasurement and
 * CreateMeasurement only build and return objects without saving them. Temperature and signature
 * measurements get their alarm status from the alarm service, computed from the measured value.
 * Graph points come from the remote measurements API, not from local storage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.SQLite;
using Sensor.Sensors.QuickCollectShared;
using Foundation;

namespace BrilaNor.Core.Services.Measurements {
    public class DefaultMeasurementService : IMeasurementService {
        /// <summary>
        /// Unit stored by CreateNumeric when the caller passes a null unit.
        /// </summary>
        private const string DEFAULT_NUMERIC_UNIT = "unit";
        private readonly ISQLiteMeasurementRepository measurementRepository;
        private readonly ISQLiteRoutesRepository routesRepository;
        private readonly IBraretoMeasurementsApi measurementsApi;
        private readonly IRoutesService routesService;
        private readonly IAlarmService alarmService;
        private readonly ILogger logger;
        public DefaultMeasurementService(ISQLiteMeasurementRepository measurementRepository, ILogger logger, ISQLiteRoutesRepository routesRepository, IRoutesService routesService, IBraretoMeasurementsApi measurementsApi, IAlarmService alarmService) {
            this.measurementRepository = measurementRepository;
            this.routesRepository = routesRepository;
            this.logger = logger;
            this.measurementsApi = measurementsApi;
            this.routesService = routesService;
            this.alarmService = alarmService;
        }
        /// <summary>
        /// Rejects null, empty or any string that Guid.TryParse cannot read, so "abc" throws
        /// ArgumentException. The create and save methods that call this log the exception in their
        /// catch blocks and rethrow it.
        /// </summary>
        private void ValidatePointId(string pointId) {
            if (string.IsNullOrEmpty(pointId) || !Guid.TryParse(pointId, out _)) {
                throw new ArgumentException($"Point Id is null, empty or not a valid guid! PointId: {pointId}");
            }
        }
        /// <summary>
        /// Fills a new signature measurement but does not store it, and returns it as an already
        /// completed task. The type must be one the repository turns into an ISignatureMeasurement,
        /// because the `as` cast gives null otherwise and the first assignment then throws. That
        /// exception is logged and rethrown like any other.
        /// </summary>
        private Task<ISignatureMeasurement> CreateSignatureMeasurement(string pointId, RouteId routeId, double speedRPM,
            MeasurementType type, List<SensorDataValuePair> timeWaveForm, List<SensorDataValuePair> spectrum, double spectrumOverall, string sensorSerialNumber, bool externalSensorUsed = false, AlarmStatus alarmStatus = AlarmStatus.NOT_CONFIGURED) {
            try {
                ValidatePointId(pointId);
                var m = measurementRepository.CreateMeasurement(type) as ISignatureMeasurement;
                m.Id = Guid.NewGuid().ToString();
                m.RouteId = routeId.Id;
                m.TimeWaveForm = timeWaveForm;
                m.Spectrum = spectrum;
                m.Overall = spectrumOverall;
                m.PointId = pointId;
                m.TimeStamp = DateTime.Now;
                m.SensorSerialNumber = sensorSerialNumber;
                m.ExternalSensorUsed = externalSensorUsed;
                m.MeasurementAlarmStatus = alarmStatus;
                m.SpeedRPM = speedRPM;
                return Task.FromResult(m);
            } catch(Exception e) {
                logger.Error(e, "Error while creating signature measurement");
                throw;
            }
        }

        /// <summary>
        /// The alarm status is computed from the raw temperature before the object is built. The
        /// measurement is then created with type Temperature and unit "C", and it is returned
        /// without being saved.
        /// </summary>
        public async Task<IMeasurement> CreateTemperatureMeasurement(string pointId, string routeId, double temperatureValue, string sensorSerialNumber = null) {
            var status = await alarmService.CalculateAlarmStatus(pointId, routeId, temperatureValue).ConfigureAwait(false);
            return CreateNumeric(pointId, new RouteId(routeId), temperatureValue, "C", status, MeasurementType.Temperature, sensorSerialNumber);
        }

        /// <summary>
        /// Synchronous builder used by both the temperature and numeric save paths. A null type
        /// falls back to Numeric and a null unit falls back to DEFAULT_NUMERIC_UNIT. For example,
        /// CreateNumeric(id, route, 4.2) gives a Numeric measurement with value 4.2 and unit
        /// "unit".
        /// </summary>
        public INumericValueMeasurement CreateNumeric(string pointId, RouteId routeId, double data, string unit = null, AlarmStatus alarmStatus = AlarmStatus.NOT_CONFIGURED,MeasurementType? measurementType =null, string sensorSerialNumber = null) {
            try {
                ValidatePointId(pointId);
                var m = measurementRepository.CreateMeasurement(measurementType ?? MeasurementType.Numeric) as INumericValueMeasurement;
                m.Id = Guid.NewGuid().ToString();
                m.Value = data;
                m.Unit = unit ?? DEFAULT_NUMERIC_UNIT;
                m.PointId = pointId;
                m.TimeStamp = DateTime.Now;
                m.RouteId = routeId.Id;
                m.MeasurementAlarmStatus = alarmStatus;
                m.SensorSerialNumber = sensorSerialNumber;
                return m;
            } catch(Exception e) {
                logger.Error(e, "Error while creating numeric measurement");
                throw;
            }
        }

        /// <summary>
        /// The first-measurement check and the in-progress call run before the point id is
        /// validated inside CreateNumeric. An invalid id can therefore still trigger the status
        /// call for an empty route, and only then throw.
        /// </summary>
        public async Task<bool> SaveNumeric(string pointId, RouteId routeId, double value, string unit = null, AlarmStatus alarmStatus = AlarmStatus.NOT_CONFIGURED) {
            if (await IsFirstCollectedMeasurement(routeId.Id).ConfigureAwait(false)) {
                SendRouteInProgressStatus(routeId.Id);
            }

            // The in-progress call is fire-and-forget, so the add is not held up by the network.
            return await SaveNumeric(CreateNumeric(pointId, routeId, value, unit, alarmStatus)).ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps the repository add so that failures are logged before they reach the caller.
        /// </summary>
        private async Task<bool> SaveNumeric(INumericValueMeasurement measurement) {
            try {
                return await measurementRepository.Add(measurement).ConfigureAwait(false);
            } catch (Exception e) {
                logger.Error(e, "Error while saving numeric measurement");
                throw;
            }
        }

        public async Task<bool> SaveSingleChoice(string pointId, RouteId routeId, string answer, AlarmStatus alarmStatus = AlarmStatus.NOT_CONFIGURED) {
            try {
                ValidatePointId(pointId);
                var measurement = measurementRepository.CreateMeasurement(MeasurementType.SingleChoice) as ISingleChoiceMeasurement;
                measurement.Answer = answer;
                measurement.Id = Guid.NewGuid().ToString();
                measurement.PointId = pointId;
                measurement.TimeStamp = DateTime.Now;
                measurement.RouteId = routeId.Id;
                measurement.MeasurementAlarmStatus = alarmStatus;

                // The check must come before Add. Once the record is stored, HasMeasurements
                // reports true and the status would never be sent.
                if (await IsFirstCollectedMeasurement(measurement.RouteId).ConfigureAwait(false)) {
                    SendRouteInProgressStatus(measurement.RouteId);
                }
                return await measurementRepository.Add(measurement).ConfigureAwait(false);
            }
            catch (Exception e) {
                logger.Error(e, "Error while saving single choice measurement");
                throw;
            }
        }

        /// <summary>
        /// The answers array is stored as given; it is not copied or checked for empty or duplicate
        /// entries.
        /// </summary>
        public async Task<bool> SaveMultiChoice(string pointId, RouteId routeId, string[] answers, AlarmStatus alarmStatus = AlarmStatus.NOT_CONFIGURED) {
            try {
                ValidatePointId(pointId);
                var measurement = measurementRepository.CreateMeasurement(MeasurementType.MultiChoice) as IMultiChoiceMeasurement;
                measurement.Answers = answers;
                measurement.Id = Guid.NewGuid().ToString();
                measurement.PointId = pointId;
                measurement.TimeStamp = DateTime.Now;
                measurement.RouteId = routeId.Id;
                measurement.MeasurementAlarmStatus = alarmStatus;
                
                if (await IsFirstCollectedMeasurement(measurement.RouteId).ConfigureAwait(false)) {
                    SendRouteInProgressStatus(measurement.RouteId);
                }
                return await measurementRepository.Add(measurement).ConfigureAwait(false);
            }
            catch (Exception e) {
                logger.Error(e, "Error while saving multichoice measurement");
                throw;
            }
        }

        /// <summary>
        /// The node id must be a GUID just like a point id. No alarm status is set here, so it
        /// keeps whatever value CreateMeasurement gives it.
        /// </summary>
        public async Task<bool> SaveCompliance(string nodeId, RouteId routeId, string complianceStatus) {
            try {
                ValidatePointId(nodeId);
                var compliance = measurementRepository.CreateMeasurement(MeasurementType.Compliance) as IComplianceMeasurement;
                compliance.Id = Guid.NewGuid().ToString();
                compliance.ComplianceStatus = complianceStatus;
                compliance.PointId = nodeId;
                compliance.TimeStamp = DateTime.Now;
                compliance.RouteId = routeId.Id;

                if (await IsFirstCollectedMeasurement(compliance.RouteId).ConfigureAwait(false)) {
                    SendRouteInProgressStatus(compliance.RouteId);
                }

                return await measurementRepository.Add(compliance).ConfigureAwait(false);
            }
            catch (Exception e) {
                logger.Error(e, "Error when saving compliance measurement");
                throw;
            }
        }
        /// <summary>
        /// Stores an already built measurement without validating its point id and without logging,
        /// so repository exceptions reach the caller unlogged.
        /// </summary>
        public async Task<bool> SaveMeasurement(IMeasurement m) {
            if (await IsFirstCollectedMeasurement(m.RouteId).ConfigureAwait(false)) {
                SendRouteInProgressStatus(m.RouteId);
            }

            return await measurementRepository.Add(m).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null both when the repository finds nothing and when the measurement it returns
        /// for this asset and route is not a compliance measurement.
        /// </summary>
        public async Task<IComplianceMeasurement> GetComplianceByAssetId(string assetId, string routeId) {
            var measurement = await measurementRepository.GetLatestByPointId(assetId, routeId).ConfigureAwait(false);
            if(measurement == null) {
                return null;
            }

            if (measurement is IComplianceMeasurement c) {
                return c;
            }
            return null;
        }

        /// <summary>
        /// The cast through object is checked at run time, so a stored measurement that is not a T
        /// throws InvalidCastException. A null result passes through as null when T is a reference
        /// type.
        /// </summary>
        public async Task<T> GetLatestMeasurementByPointId<T>(string pointId, string routeId) => (T)(object)await measurementRepository.GetLatestByPointId(pointId, routeId).ConfigureAwait(false);

        /// <summary>
        /// Hands the given id straight to DeleteById; failures are logged and rethrown.
        /// </summary>
        public async Task<bool> DeleteDataForMeasurement(string pointId) {
            try {
                return await measurementRepository.DeleteById(pointId).ConfigureAwait(false);
            }
            catch (Exception e) {
                logger.Error(e,"Failed to delete measurement from repository");
                throw;
            }
        }

        /// <summary>
        /// Runs on the thread pool and is not awaited, so callers continue at once. Routes that are
        /// not found, or that are locally created or ad hoc, are skipped. A failure of the remote
        /// status call is logged with the route id and swallowed.
        /// </summary>
        private void SendRouteInProgressStatus(string routeId) {
            Task.Run(async () => {
                var route = await routesRepository.GetRouteById(new RouteId(routeId)).ConfigureAwait(false);
                if(route is null) {
                    return;
                }

                if(route.IsLocallyCreated || route.IsAdHoc) {
                    return;
                }

                try {
                    logger.Info($"SendRouteInProgressStatus");
                    await routesService.SetInProgressStatusForRoute(routeId).ConfigureAwait(false);
                }
                catch(Exception e) {
                    logger.WithParam(nameof(routeId), routeId).Error(e, "Failed to send in progress status");
                }
            });
        }

        /// <summary>
        /// Each request gets a fresh RequestID and asks for an Amount of 5. Only the response's
        /// Points list is returned.
        /// </summary>
        public async Task<List<GraphPoint>> GetLatestGraphPointsFromRemote(string nodeId) {
            return (await measurementsApi.GetGraphPoints(new GetGraphPointsRequest {
                RequestID = Guid.NewGuid().ToString(),
                NodeID = nodeId,
                Amount = 5
            }).ConfigureAwait(false)).Points;
        }

        /// <summary>
        /// Reports true when at least one compliance measurement was removed, and false when the
        /// count is 0.
        /// </summary>
        public async Task<bool> RemoveComplianceMeasurement(string assetId, string routeId) {
            try {
                var numberOfCompliancesDeleted = await measurementRepository.DeleteMeasurementsOfType(assetId,routeId, MeasurementType.Compliance).ConfigureAwait(false);
                return numberOfCompliancesDeleted > 0;
            } catch (Exception e) {
                logger.Error(e,"Failed to delete compliance measurement from repository");
                throw;
            }
        }

        /// <summary>
        /// Same count-to-bool rule as RemoveComplianceMeasurement, for any measurement type and
        /// without logging.
        /// </summary>
        public async Task<bool> DeleteNodeData(string nodeId, string routeId, MeasurementType measurementType) {
            var deletedCount = await measurementRepository.DeleteMeasurementsOfType(nodeId, routeId, measurementType).ConfigureAwait(false);
            return deletedCount > 0;
        }

        /// <summary>
        /// The alarm status is derived from the overall value. The same value is also stored as the
        /// signature's Overall, and the result is not saved.
        /// </summary>
        public async Task<IMeasurement> CreateMeasurement(string pointId, string routeId, double overallValue, double speedRpm, MeasurementType measurementType, List<SensorDataValuePair> twf, List<SensorDataValuePair> spectrum, string qcSensorSerialNumber, bool extensionSensorUsed) {
            var alarmStatus = await alarmService.CalculateAlarmStatus(pointId, routeId, overallValue).ConfigureAwait(false);
            return await CreateSignatureMeasurement(pointId, new RouteId(routeId), speedRpm,
                                                    measurementType, twf, spectrum, overallValue,
                                                    qcSensorSerialNumber, extensionSensorUsed,
                                                    alarmStatus).ConfigureAwait(false);
        }

        /// <summary>
        /// Delegates the write to the repository's own SetNumericMeasurement without validating the
        /// point id, and returns no result.
        /// </summary>
        public async Task SetNumericMeasurement(string pointId, string routeId, double value, string unit, AlarmStatus alarmStatus) {
            if(await IsFirstCollectedMeasurement(routeId).ConfigureAwait(false)) {
                SendRouteInProgressStatus(routeId);
            }
            await measurementRepository.SetNumericMeasurement(pointId, routeId, value, unit, alarmStatus).ConfigureAwait(false);
        }

        /// <summary>
        /// True only when the repository reports no measurements for the route. For example, an
        /// empty route gives true, which triggers the in-progress status.
        /// </summary>
        private async Task<bool> IsFirstCollectedMeasurement(string routeId) {
            var hasExistingMeasurements = await measurementRepository.HasMeasurements(routeId).ConfigureAwait(false);
            return !hasExistingMeasurements;
        }
    }
}
