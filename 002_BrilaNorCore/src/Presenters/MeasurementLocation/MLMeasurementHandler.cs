/*
 * Starts a live measurement at one measurement location and reads back earlier vibration results
 * for the same node. StartMLMeasurement first checks for a conflicting extension-sensor use and
 * asks the user whether to continue. It then loads the location's sensor settings, shows the
 * result view and starts measuring through IMeasurementLocationService. The route id and node
 * given at construction scope every query.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Device;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using Sensor;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;
using System.Collections.Generic;

namespace BrilaNor.Core.Presenters.MeasurementLocations;

public class MLMeasurementHandler
{
    private readonly IMeasurementService measurementService;
    private readonly ISQLiteSensorSettingsRepository sensorSettingsRepository;
    private readonly IMeasurementLocationService measurementLocationService;
    private readonly IVibrationService vibrationService;
    private readonly RouteId routeId;
    private readonly MultiNode node;

    /// <summary>
    /// The measurement service is passed in; the settings repository, location service and
    /// vibration service come from the core container.
    /// </summary>
    public MLMeasurementHandler(IMeasurementService measurementService, RouteId routeId, MultiNode node)
    {
        this.measurementService = measurementService;
        this.routeId = routeId;
        this.node = node;
        sensorSettingsRepository = CoreIocContainer.Resolve<ISQLiteSensorSettingsRepository>();
        measurementLocationService = CoreIocContainer.Resolve<IMeasurementLocationService>();
        vibrationService = CoreIocContainer.Resolve<IVibrationService>();
    }

    public async Task<bool> StartMLMeasurement(ISQLiteMeasurementRepository measurementRepository, ViewHelpers.MeasurementLocation ml, IMeasurementLocationView view, IQuickCollectSensor sensor, double rpm)
    {
        var hasConflictingExtensionSensorUsage = await sensorSettingsRepository.HasConflictingExtensionSensorUsage(ml.LocationId, node.AssetId, routeId.Id);
        // The prompt appears only when the location has a temperature point and a conflict is
        // reported. Declining returns false before anything is shown or measured.
        if (ml.Nodes.Any(point => point.MeasurementType == MeasurementType.Temperature) && hasConflictingExtensionSensorUsage)
        {
            var shouldUseTemperatureSensor = await view.ConfirmUseExtensionSensor(TK.Points.ConflictingSensorTypesTitle, TK.Points.ConflictingSensorTypesMessage);
            if (!shouldUseTemperatureSensor)
            {
                return false;
            }
        }

        var didSucceed = false;
        try
        {
            var mlSettings = await MeasurementLocationSettingsHelper.GetMeasurementLocationSettings(sensorSettingsRepository, ml, routeId.Id);
            view.ShowResultView();
            // Only QuickCollectDataStatusException is caught. Any other exception leaves the
            // method and skips the button check below.
            await measurementLocationService.StartMeasuring(sensor, ml, mlSettings, routeId.Id, rpm);
            vibrationService.Vibrate(0);
            didSucceed = true;
        }
        catch (QuickCollectDataStatusException e)
        {
            vibrationService.Vibrate(0);
            // The failing point id is matched against this location's nodes; if no node matches,
            // no error is shown.
            var measurementType = ml.Nodes.FirstOrDefault(n => n.Id == e.PointId)?.MeasurementType;
            if (measurementType != null)
                view.OnShowError(TK.ErrorOccurred, BraretoConfigurationParameterNames.GetMessageWithBraretoParamaterName(e, (MeasurementType)measurementType), null);
        }

        // Runs after both a success and a handled data-status failure. It hides the measure button
        // once the node has any measurement on this route.
        if (await measurementRepository.HasMeasurementForPoint(node, routeId.Id))
        {
            view.OnShowMeasureButton(false);
        }

        return didSucceed;
    }

    public async Task<IEnumerable<ISignatureMeasurement>> LoadPreviousVibrationMeasurements()
    {
        var measurements = new List<ISignatureMeasurement>();
        // A null node gives an empty result. Points are queried one after another, points without
        // a saved measurement are left out, and results keep the AllNodeIds order.
        foreach (var pointId in node?.AllNodeIds ?? [])
        {
            var latestMeasurement = await measurementService.GetLatestMeasurementByPointId<ISignatureMeasurement>(pointId, routeId.Id);
            if (latestMeasurement != null)
            {
                measurements.Add(latestMeasurement);
            }
        }

        return measurements;
    }
}
