/*
 * Creates, saves, reads and deletes measurements for points on a route. The kinds covered are
 * numeric values, single- and multiple-choice answers, compliance status, temperatures, and
 * readings with twf and spectrum value pairs. Some methods take a RouteId while others take a
 * plain string route id, so callers must match each signature. IMeasurementSessionService,
 * declared alongside, holds only a flag for the device-not-connected alert.
 */
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using Sensor.Sensors.QuickCollectShared;
using MeasurementLocation = BrilaNor.Core.ViewHelpers.MeasurementLocation;

namespace BrilaNor.Core.Services.Measurements;

using System.Collections.Generic;
using System.Threading.Tasks;

public interface IMeasurementService
{
    /// <summary>
    /// Synchronous, and returns an INumericValueMeasurement without saving it. alarmStatus defaults
    /// to NOT_CONFIGURED, and unit, measurementType and sensorSerialNumber default to null.
    /// </summary>
    INumericValueMeasurement CreateNumeric(string pointId, RouteId routeId, double data, string unit = null, AlarmStatus alarmStatus = AlarmStatus.NOT_CONFIGURED, MeasurementType? measurementType = null, string sensorSerialNumber = null);

    /// <summary>
    /// Returns a bool and, unlike CreateNumeric, takes no measurement type or sensor serial number.
    /// </summary>
    Task<bool> SaveNumeric(
        string pointId,
        RouteId routeId,
        double value,
        string unit = null,
        AlarmStatus alarmStatus = AlarmStatus.NOT_CONFIGURED);
    
    Task<bool> SaveSingleChoice(string pointId, RouteId routeId, string answer, AlarmStatus alarmStatus);
    
    /// <summary>
    /// Answers are passed as a string array, whereas SaveSingleChoice takes one string.
    /// </summary>
    Task<bool> SaveMultiChoice(string pointId, RouteId routeId, string[] answers, AlarmStatus alarmStatus);

    /// <summary>
    /// Takes the compliance status as a string, whereas the compliance service takes a status id
    /// with a list of assets.
    /// </summary>
    Task<bool> SaveCompliance(string nodeId, RouteId routeId, string complianceStatus);
    
    Task<bool> SaveMeasurement(IMeasurement m);

    Task<bool> DeleteDataForMeasurement(string measurementId);

    /// <summary>
    /// Deletion is scoped by node id, route id and MeasurementType together.
    /// </summary>
    Task<bool> DeleteNodeData(string nodeId, string routeId, MeasurementType measurementType);

    Task<bool> RemoveComplianceMeasurement(string assetId, string routeId);

    /// <summary>
    /// Generic lookup where the caller chooses T as the expected measurement type.
    /// </summary>
    Task<T> GetLatestMeasurementByPointId<T>(string pointId, string routeId);

    Task<IComplianceMeasurement> GetComplianceByAssetId(string assetId, string routeId);
    
    Task<List<GraphPoint>> GetLatestGraphPointsFromRemote(string nodeId);

    /// <summary>
    /// Takes the overall value, speed in RPM, twf and spectrum lists of SensorDataValuePair, the
    /// sensor serial number, and whether an extension sensor was used.
    /// </summary>
    Task<IMeasurement> CreateMeasurement(
        string pointId,
        string routeId,
        double overallValue,
        double speedRpm,
        MeasurementType measurementType,
        List<SensorDataValuePair> twf,
        List<SensorDataValuePair> spectrum,
        string qcSensorSerialNumber,
        bool extensionSensorUsed);

    /// <summary>
    /// The sensor serial number is optional and defaults to null.
    /// </summary>
    Task<IMeasurement> CreateTemperatureMeasurement(string pointId, string routeId, double temperatureValue, string sensorSerialNumber = null);

    /// <summary>
    /// Returns no result, unlike SaveNumeric, and requires the unit and alarm status explicitly.
    /// </summary>
    Task SetNumericMeasurement(string pointId, string routeId, double value, string unit, AlarmStatus alarmStatus);
}

public interface IMeasurementSessionService
{
    bool DidShowDeviceNotConnectedAlert { get; set; }
}
