/*
 * Runs one measurement session for a measurement location on a QuickCollect sensor. StartMeasuring
 * stores its inputs for RetakeLastMeasurement, creates a cancellation source and runs
 * GetMeasurements, which collects each sub-node in turn through TryCollectAllMeasurements. For
 * each sub-node the sensor is first set up, by writing settings or turning off the LED, then a
 * signature or all-in-one measurement is started, and the callback result is awaited through a
 * TaskCompletionSource. Results build up in Data and are reported through the callbacks.
 * Measurements are saved and OnFinished raised only when every sub-node succeeds without abnormal
 * values; otherwise OnFailed fires, and a sensor disconnect cancels the run.
 */
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Extensions;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.Device;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.ViewHelpers;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Services.Measurements;

public class MeasurementLocationService : IMeasurementLocationService
{
    private readonly ISensorSettingsService sensorSettingsService;
    private readonly IMeasurementService measurementService;
    private readonly ISQLiteMeasurementRepository measurementRepository;
    private readonly ISQLiteSensorSettingsRepository sensorSettingsRepository;
    private readonly ILogger logger;

    /// <summary>
    /// Holds one inner list per collected sub-node, in collection order. A failed sub-node adds a
    /// list whose entries are marked Failed. Each StartMeasuring replaces it with a new empty list.
    /// </summary>
    private List<List<MeasurementLocationPointData>> Data { get; set; }
    /// <summary>
    /// Set from a QuickCollectICPException when the sensor state does not match the external sensor
    /// setting, and reset to null at the start of each collection run.
    /// </summary>
    public QuickCollectICPStatusError QcIcpStatusError { get; private set; }

    public Action<int, int, List<MeasurementType>> OnMeasurementStarted { get; set; }
    public Action OnMeasurementLocationReset { get; set; }
    public Action<List<MeasurementLocationPointData>> OnMeasurementReceived { get; set; }

    /// <summary>
    /// True only while a started measurement task has not completed; false before the first start.
    /// </summary>
    public bool IsMeasuring => measurementTask is { IsCompleted: false };
    public Guid? LastUsedSensorId => (sensor as IBluetoothSensor)?.ID;
    public string LastUsedSensorName => (sensor as IBluetoothSensor)?.Name;
    public bool LastUsedSensorIsCMDT392 => sensor?.ModelNumber is QuickCollectModelNumber.CMDT_392 or QuickCollectModelNumber.CMDT_392W3;

    public Action OnFinished { get; set; }
    public Action OnSensorDisconnected { get; set; }
    public Action OnFailed { get; set; }

    private Task measurementTask;
    private CancellationTokenSource cts;
    /// <summary>
    /// Progress fields written by TryCollectAllMeasurements and read by GetProgress; the index is
    /// 1-based.
    /// </summary>
    private int currentMeasurementIndex;
    private int expectedNumberOfMeasurements;
    private List<MeasurementType> currentMeasurementTypes;

    private IQuickCollectSensor sensor;
    /// <summary>
    /// Inputs of the most recent StartMeasuring, which RetakeLastMeasurement runs again.
    /// </summary>
    private MeasurementLocationSettings lastUsedSensorSettings;
    private MeasurementLocation lastUsedMeasurementLocation;
    private string lastUsedRouteId;
    private double lastUsedSpeedRpm;

    public MeasurementLocationService(ISensorSettingsService sensorSettingsService, IMeasurementService measurementService, ISQLiteMeasurementRepository measurementRepository, ISQLiteSensorSettingsRepository sensorSettingsRepository, ILogger logger)
    {
        this.sensorSettingsService = sensorSettingsService;
        this.measurementService = measurementService;
        this.measurementRepository = measurementRepository;
        this.sensorSettingsRepository = sensorSettingsRepository;
        this.logger = logger;
    }

    public List<List<MeasurementLocationPointData>> GetCollectedMeasurements(out bool finished, out bool failed)
    {
        // True whenever no task is running, so it is also true before any measurement has started.
        finished = !IsMeasuring;
        // True if any entry in any group is marked Failed, whether from an exception or from
        // abnormal values; false when Data is null.
        failed = Data?.SelectMany(group => group)?.Any(m => m.Failed) == true;
        // Each inner list is copied, so changes to the returned lists don't reach Data, but the
        // point data objects themselves are shared.
        return Data?.Select(group => new List<MeasurementLocationPointData>(group)).ToList() ?? [];
    }

    public async Task CancelMeasurement()
    {
        // Cancels only a running task whose token is not already cancelled. Awaiting the task lets
        // the caller continue once collection has stopped, and the cancellation exception it ends
        // with is swallowed.
        if (measurementTask is { IsCompleted: false } && !cts.IsCancellationRequested)
        {
            cts.Cancel();
            try
            {
                await measurementTask;
            }
            catch (OperationCanceledException) { }
        }
    }

    public void GetProgress(out int currentMeasurementIndex, out int expectedNumberOfMeasurements, out List<MeasurementType> currentMeasurementTypes)
    {
        currentMeasurementIndex = this.currentMeasurementIndex;
        expectedNumberOfMeasurements = this.expectedNumberOfMeasurements;
        // Returns an empty list instead of null before the first sub-node has started.
        currentMeasurementTypes = this.currentMeasurementTypes ?? new List<MeasurementType>();
    }

    public async Task RetakeLastMeasurement(IQuickCollectSensor sensor)
    {
        // Does nothing unless an earlier StartMeasuring stored all three inputs. The given sensor
        // may differ from the one used before.
        if (lastUsedSensorSettings != null &&
            lastUsedMeasurementLocation != null &&
            lastUsedRouteId != null)
        {
            await StartMeasuring(sensor, lastUsedMeasurementLocation, lastUsedSensorSettings, lastUsedRouteId, lastUsedSpeedRpm);
        }
    }

    public async Task StartMeasuring(IQuickCollectSensor quickCollectSensor, MeasurementLocation measurementLocation, MeasurementLocationSettings settings, string routeId, double speedRpm)
    {
        // Stored before the run starts, so a retake repeats these inputs even if this run fails or
        // is cancelled.
        lastUsedSensorSettings = settings;
        lastUsedMeasurementLocation = measurementLocation;
        lastUsedRouteId = routeId;
        lastUsedSpeedRpm = speedRpm;
        sensor = quickCollectSensor;

        // A new source for each run; CancelMeasurement and a sensor disconnect both cancel it.
        cts = new CancellationTokenSource();
        try
        {
            Data = new List<List<MeasurementLocationPointData>>();
            // The task is kept in a field before it is awaited, so IsMeasuring and
            // CancelMeasurement can see it while it runs.
            measurementTask = GetMeasurements(measurementLocation.SubNodes, settings, measurementLocation.LocationId, routeId, speedRpm, cts.Token);
            // A cancelled run ends quietly here; other exceptions reach the caller.
            await measurementTask;
        }
        catch (OperationCanceledException) { }
    }

    private async Task GetMeasurements(IEnumerable<MultiNode> subNodes, MeasurementLocationSettings settings, string measurementLocationId, string routeId, double speedRpm, CancellationToken cancellationToken)
    {
        try
        {
            List<IMeasurement> skippedMeasurements = [];

            // With a temperature-only external sensor, temperature nodes are not measured. They
            // get zero-valued placeholder measurements that are saved after a successful run, and
            // sub-nodes made only of temperature nodes are dropped from collection.
            if (settings.ExternalSensorUsage == QuickCollectConstants.ExternalSensorUsage.TemperatureSensorOnly)
            {
                subNodes = CreateDummyMeasurementsForTemperaturePoints(subNodes, routeId, skippedMeasurements);
            }

            var allMeasurementsSucceeded = await TryCollectAllMeasurements(subNodes, settings, routeId, speedRpm, cancellationToken);

            if (allMeasurementsSucceeded)
            {
                // Saving happens only after every sub-node has succeeded, so a failed or cancelled
                // run stores nothing.
                await SaveAllMeasurements(routeId, skippedMeasurements);
                OnFinished?.Invoke();
            }
            else
            {
                OnFailed?.Invoke();
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Checks the spectrum and time waveform of each signature measurement for abnormal X or Y
    /// values. Each offending entry is marked Failed and logged, and the loop continues so that
    /// every such entry is marked. Measurements that are not signatures are not checked.
    /// </summary>
    private bool ContainsInvalidValues(List<MeasurementLocationPointData> measurementLocationPointDatas)
    {
        var contains = false;
        foreach (var m in measurementLocationPointDatas)
        {
            if (m.Measurement.AsSignature(out var signature))
            {
                var spectrumAbnormalValues = GetAbnormalValues(signature.Spectrum);
                var twfAbnormalValues = GetAbnormalValues(signature.TimeWaveForm);

                if (spectrumAbnormalValues.Any() || twfAbnormalValues.Any())
                {
                    m.Failed = true;
                    contains = true;
                    logger
                        .WithParam("pointId", signature.PointId)
                        .WithParam("routeId", signature.RouteId)
                        .WithParam("spectrumAbnormalValues", string.Join(",", spectrumAbnormalValues))
                        .WithParam("twfAbnormalValues", string.Join(",", twfAbnormalValues))
                        .WithParams((sensor as IBluetoothSensor)?.GetSensorParametersForLog(true) ?? [])
                        .Error("Measurement contains abnormal values");
                }
            }
        }
        return contains;
    }

    /// <summary>
    /// Returns each pair with an abnormal X or Y value, formatted as "(x, y)" with the invariant
    /// culture so the log text does not depend on locale. A null list gives an empty result.
    /// </summary>
    private static List<string> GetAbnormalValues(List<SensorDataValuePair>? sensorDataValuePairs)
    {
        string Formatted(SensorDataValuePair pair)
        {
            var x = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", pair.XAxisValue);
            var y = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", pair.YAxisValue);
            return $"({x}, {y})";
        }

        return sensorDataValuePairs?.Where(m => m.XAxisValue.IsAbnormal() || m.YAxisValue.IsAbnormal()).Select(Formatted).ToList() ?? [];
    }

    /// <summary>
    /// Adds a zero-valued numeric measurement, with SkipUpload set, for each temperature node to
    /// skippedMeasurements. Returns the sub-nodes that hold at least one node that is not a
    /// temperature node. Example: sub-node A has one temperature node, and B has a temperature node
    /// plus another node. Two placeholders are created, A is dropped, and B is kept whole with its
    /// temperature node.
    /// </summary>
    private IEnumerable<MultiNode> CreateDummyMeasurementsForTemperaturePoints(IEnumerable<MultiNode> subNodes, string routeId, List<IMeasurement> skippedMeasurements)
    {
        // copy temperature points without measurement
        // create dummy measurements for all temperature points
        var temperaturePoints = subNodes
            .SelectMany(nodes => nodes.Nodes)
            .Where(node => node.MeasurementType.GetValueOrDefault() == MeasurementType.Temperature);

        // AddRange enumerates the query here, so the placeholders are created once.
        skippedMeasurements.AddRange(temperaturePoints
            .Select(node =>
            {
                var m = measurementService.CreateNumeric(
                    node.Id,
                    new RouteId(routeId),
                    0,
                    alarmStatus: AlarmStatus.NOT_CONFIGURED,
                    measurementType: MeasurementType.Temperature);
                m.SkipUpload = true;
                return m;
            }));

        // This result is lazy: TryCollectAllMeasurements enumerates it twice, once in Count and
        // once in its loop.
        return subNodes.Where(node => node.Nodes.Any(subnode => subnode.MeasurementType.GetValueOrDefault() != MeasurementType.Temperature));
    }

    /// <summary>
    /// Subscribed to the sensor only while TryCollectAllMeasurements runs; it cancels the current
    /// run, then notifies the listener.
    /// </summary>
    private void OnSensorDisconnectedAction()
    {
        cts?.Cancel();
        OnSensorDisconnected?.Invoke();
    }

    /// <summary>
    /// Collects sub-nodes in order and stops at the first one that throws. In that case it adds a
    /// Failed group and returns false. It throws OperationCanceledException when cancelled between
    /// sub-nodes. Otherwise it returns true only if no measurement had abnormal values.
    /// </summary>
    private async Task<bool> TryCollectAllMeasurements(IEnumerable<MultiNode> subNodes, MeasurementLocationSettings allSettings, string routeId, double speedRpm, CancellationToken cancellationToken)
    {
        var containsInvalidValues = false;
        currentMeasurementIndex = 1;
        // Example with 3 sub-nodes: Data holds 0, 1 and 2 groups before each start, so the index
        // reported is 1, 2 and 3.
        expectedNumberOfMeasurements = subNodes.Count();
        QcIcpStatusError = null;

        OnMeasurementLocationReset?.Invoke();
        // Removed again on both the failure return and the normal end of the loop.
        sensor.OnDisconnected += OnSensorDisconnectedAction;
        foreach (var node in subNodes)
        {
            // Checked before each sub-node, so a cancel between measurements takes effect before
            // the next one starts.
            cancellationToken.ThrowIfCancellationRequested();
            currentMeasurementTypes = node.Nodes.Select(n => n.MeasurementType!.Value).ToList();
            currentMeasurementIndex = Data.Count + 1;
            OnMeasurementStarted?.Invoke(currentMeasurementIndex, expectedNumberOfMeasurements, currentMeasurementTypes);

            var loggerWithParams = logger
                .WithParam("routeId", routeId)
                .WithParam("pointId", node.PointId)
                .WithParam("externalSensor", $"{allSettings.ExternalSensorUsage}")
                .WithParam("type", node.IsQuickCollectMeasurement ? "3in1" : "signature");

            // missingRpm is logged only when the sub-node's node is not a temperature point, and
            // is true when speedRpm is 0.
            if (node.Node.MeasurementType.GetValueOrDefault() != MeasurementType.Temperature)
            {
                loggerWithParams = loggerWithParams.WithParam("missingRpm", speedRpm == 0);
            }

            if (!node.IsQuickCollectMeasurement)
            {
                // GetDataStatus indexes a dictionary, so a signature point without settings throws
                // KeyNotFoundException here, outside the try block.
                var settings = allSettings.GetDataStatus(node.PointId);
                if (settings is not null)
                {
                    loggerWithParams = loggerWithParams.WithParams(settings.SettingsForLogging("connectedDevice.settings"));
                }
            }

            try
            {
                List<MeasurementLocationPointData> measurements;
                if (node.IsQuickCollectMeasurement)
                {
                    // Waits until the sensor reports a result or a failure, or until the token is
                    // cancelled.
                    var data = await GetAllInOneMeasurement(node.PointId, allSettings.ExternalSensorUsage, cancellationToken);

                    if (sensor is not null)
                    {
                        loggerWithParams = loggerWithParams.WithParams(sensor.GetSensorParametersForLog(false));
                    }
                    loggerWithParams.Info("Measurement done successfully");
                    measurements = await measurementService.CreateAllInOneMeasurements(node.Nodes.ToList(), data, routeId, speedRpm, sensor);
                    Data.Add(measurements);
                }
                else
                {
                    var data = await GetSignatureMeasurement(node.PointId, allSettings.GetDataStatus(node.PointId)!, allSettings.ExternalSensorUsage, cancellationToken);

                    // The configuration returned with the data must equal the settings that were
                    // written. A mismatch is logged and thrown, so the catch below handles it as a
                    // failed sub-node.
                    if (!data.Configuration.SettingsEquals(allSettings.GetDataStatus(node.PointId)))
                    {
                        loggerWithParams
                            .WithParam("diff", allSettings.GetDataStatus(node.PointId)!.SettingsDiffForLogging(data.Configuration))
                            .WithParams(sensor.GetSensorParametersForLog(true))
                            .Error("Measurement settings do not match");
                        throw new Exception("Measurement settings do not match");
                    }

                    if (sensor is not null)
                    {
                        loggerWithParams = loggerWithParams.WithParams(sensor.GetSensorParametersForLog(false));
                    }
                    loggerWithParams.Info("Measurement done successfully");
                    measurements = await measurementService.CreateSignatureMeasurement(node.Node, routeId, data, speedRpm, sensor);
                    Data.Add(measurements);
                }

                // Abnormal values do not stop collection; they only make the final result false.
                if (ContainsInvalidValues(measurements))
                {
                    containsInvalidValues = true;
                }
                OnMeasurementReceived?.Invoke(measurements);
            }
            catch (Exception e)
            {
                if (sensor is not null)
                {
                    loggerWithParams = loggerWithParams.WithParams(sensor.GetSensorParametersForLog(true));
                }
                if (e is QuickCollectICPException qcException)
                {
                    QcIcpStatusError = qcException.Error;
                    loggerWithParams = loggerWithParams.WithParam("icpError", qcException.Error);
                }
                // A cancel while a measurement is pending also lands here as
                // TaskCanceledException, so that run returns false and raises OnFailed rather than
                // ending as cancelled.
                loggerWithParams.Warn(e, "Measurement failed");

                // One Failed entry per node, so GetCollectedMeasurements reports this sub-node as
                // failed.
                var measurements = node.Nodes.Select(n => new MeasurementLocationPointData(n.Id, n.MeasurementType!.Value) { Failed = true }).ToList();
                Data.Add(measurements);

                sensor.OnDisconnected -= OnSensorDisconnectedAction;

                return false;
            }
        }
        sensor.OnDisconnected -= OnSensorDisconnectedAction;

        // A cancel that arrives after the last sub-node still ends the run as cancelled, not
        // finished.
        cancellationToken.ThrowIfCancellationRequested();

        return !containsInvalidValues;
    }

    /// <summary>
    /// Saves each collected measurement and, where the entry has a DataStatus, its sensor settings
    /// under the measurement id. The skipped temperature placeholders are saved last.
    /// </summary>
    private async Task SaveAllMeasurements(string routeId, IEnumerable<IMeasurement> skippedMeasurements)
    {
        var allMeasurements = Data.SelectMany(group => group).ToList();
        foreach (var measurementLocationData in allMeasurements)
        {
            await measurementService.SaveMeasurement(measurementLocationData.Measurement);
            if (measurementLocationData.DataStatus is not null)
            {
                await sensorSettingsService.SaveMeasurementSetting(
                    measurementLocationData.Measurement.Id,
                    measurementLocationData.PointId,
                    routeId,
                    measurementLocationData.DataStatus);
            }
        }

        foreach (var measurement in skippedMeasurements)
        {
            await measurementService.SaveMeasurement(measurement);
        }
    }

    /// <summary>
    /// Setup exceptions, such as a failed write or an ICP state error, propagate from the
    /// SetupSensor await before any measurement starts. The registration is disposed when the
    /// method returns, so a later cancel no longer touches this task.
    /// </summary>
    private async Task<ISignatureData> GetSignatureMeasurement(string pointId, QuickCollectDataStatus settings, QuickCollectConstants.ExternalSensorUsage externalSensorUsage, CancellationToken cancellationToken)
    {
        var tcs = new TaskCompletionSource<ISignatureData>();
        // If setup reports false the measurement is never started and the task is faulted;
        // cancellation cancels the pending task.
        using var registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
        if (await SetupSensor(pointId, externalSensorUsage, settings))
        {
            // A cancel during setup has already cancelled tcs; this check keeps the measurement
            // from being started.
            cancellationToken.ThrowIfCancellationRequested();
            sensor.StartSignatureMeasurement(
                guid: pointId,
                onCompleted: d => tcs.TrySetResult(d),
                onFailed: () => tcs.TrySetException(new Exception("SignatureMeasurementFailed")));
        }
        else
        {
            tcs.TrySetException(new Exception("SignatureMeasurementFailed"));
        }
        return await tcs.Task;
    }

    private async Task<QuickCollectFFTData> GetAllInOneMeasurement(string pointId, QuickCollectConstants.ExternalSensorUsage externalSensorUsage, CancellationToken cancellationToken)
    {
        var tcs = new TaskCompletionSource<QuickCollectFFTData>();
        // As for the signature measurement: a failed setup faults the task, and cancellation
        // cancels it.
        using var registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
        if (await SetupSensor(pointId, externalSensorUsage))
        {
            // Same check as in the signature path: a measurement is not started after a cancel
            // during setup.
            cancellationToken.ThrowIfCancellationRequested();
            sensor.StartAllInOneMeasurement(
                guid: pointId,
                onCompleted: data => tcs.TrySetResult(data),
                onFailed: () => tcs.TrySetException(new Exception("AllInOneMeasurementFailed")));
        }
        else
        {
            tcs.TrySetException(new Exception("AllInOneMeasurementFailed"));
        }
        return await tcs.Task;
    }

    /// <summary>
    /// With settings given (signature path), it writes them to the sensor for the point. Without
    /// settings (all-in-one path), it only turns off the LED. In both cases the command status
    /// callback completes the returned task.
    /// </summary>
    private Task<bool> SetupSensor(string pointId, QuickCollectConstants.ExternalSensorUsage externalSensorUsage, QuickCollectDataStatus settings = null)
    {
        var tcs = new TaskCompletionSource<bool>();
        if (settings is null)
        {
            sensor.TurnOffLED(OnCommandStatus(sensor, tcs, externalSensorUsage));
        }
        else
        {
            sensor.WriteSettings(pointId, settings, OnCommandStatus(sensor, tcs, externalSensorUsage));
        }

        return tcs.Task;
    }

    /// <summary>
    /// Maps the write status onto the task. Failed faults it. Success checks the sensor state
    /// against the external sensor setting, then either faults with a QuickCollectICPException
    /// carrying the error or completes with true. DidNotRespond does nothing, and any other status
    /// completes with false, which the callers turn into a failed measurement.
    /// </summary>
    private static Action<WriteCommandStatus> OnCommandStatus(IQuickCollectSensor sensor, TaskCompletionSource<bool> tcs, QuickCollectConstants.ExternalSensorUsage externalSensorUsage)
    {
        return commandStatus =>
        {
            switch (commandStatus)
            {
                case WriteCommandStatus.Failed:
                    tcs.SetException(new Exception("MeasurementLocationService: failed to send settings to sensor"));
                    break;
                case WriteCommandStatus.Success:
                {
                    var icpError = QuickCollectStatusValidator.Validate(sensor, externalSensorUsage);
                    if (icpError is not null)
                    {
                        tcs.SetException(new QuickCollectICPException($"QuickCollect sensor state is invalid for current ICP setting: {externalSensorUsage}") { Error = icpError });
                        break;
                    }

                    tcs.SetResult(true);
                    break;
                }
                case WriteCommandStatus.DidNotRespond:
                    break;
                default:
                    tcs.SetResult(false);
                    break;
            }
        };
    }

    /// <summary>
    /// Deletes every stored measurement for the location and route, and the sensor settings stored
    /// under each measurement id.
    /// </summary>
    public async Task DeleteMeasurements(MeasurementLocation mloc, RouteId routeId)
    {
        var measurements = await measurementRepository.GetMeasurements(mloc, routeId);
        foreach (var m in measurements)
        {
            await measurementRepository.DeleteById(m.Id);
            await sensorSettingsRepository.DeleteByMeasurementId(m.Id);
        }
    }
}
