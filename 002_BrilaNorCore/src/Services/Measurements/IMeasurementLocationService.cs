/*
 * Runs measurements across a measurement location with a QuickCollect sensor, settings, a route id
 * and a speed in RPM. Progress is reported through assignable callbacks for reset, start, received
 * data, finish, sensor disconnection and failure. Callers can also poll progress and collected
 * data through out parameters, retake the last measurement, cancel, or delete stored measurements.
 * The last used sensor's id, name, CMDT392 flag and ICP status error are exposed as properties.
 */
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.ViewHelpers;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Services.Measurements;

public interface IMeasurementLocationService
{
    Task StartMeasuring(
        IQuickCollectSensor sensor,
        MeasurementLocation measurementLocation,
        MeasurementLocationSettings settings,
        string routeId,
        double speedRpm);

    Task RetakeLastMeasurement(IQuickCollectSensor sensor);

    Action OnMeasurementLocationReset { get; set; }
    /// <summary>
    /// Carries two ints and a MeasurementType list, the same shapes that GetProgress returns as
    /// current, total and current types.
    /// </summary>
    Action<int, int, List<MeasurementType>> OnMeasurementStarted { get; set; } 
    Action<List<MeasurementLocationPointData>> OnMeasurementReceived { get; set; }
    Action OnFinished { get; set; }
    Action OnSensorDisconnected { get; set; }
    Action OnFailed { get; set; }

    /// <summary>
    /// Synchronous counterpart of the callbacks, for callers that poll instead of subscribing.
    /// </summary>
    void GetProgress(out int current, out int total, out List<MeasurementType> currentMeasurementTypes);
        
    bool IsMeasuring { get; }

    /// <summary>
    /// Returns a list of lists of MeasurementLocationPointData, the same inner list type that
    /// OnMeasurementReceived delivers. Finished and failed flags are returned as out values.
    /// </summary>
    List<List<MeasurementLocationPointData>> GetCollectedMeasurements(out bool finished, out bool failed);

    Task DeleteMeasurements(MeasurementLocation mloc, RouteId routeId);

    Task CancelMeasurement();

    /// <summary>
    /// Nullable, so it can hold no sensor id.
    /// </summary>
    Guid? LastUsedSensorId { get; }
    QuickCollectICPStatusError QcIcpStatusError { get; }

    string LastUsedSensorName { get; }

    bool LastUsedSensorIsCMDT392 { get; }
}
