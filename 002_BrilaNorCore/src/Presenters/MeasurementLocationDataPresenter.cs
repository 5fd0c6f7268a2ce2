/*
 * Shows the measurements collected at one measurement location as view models for a collected-data
 * view, and handles cancel, retake, delete and continue. When the flag passed to the constructor
 * is set, state and results come live from the measurement location service through events that
 * ConnectListeners subscribes and DisconnectListeners removes. Otherwise Populate reads stored
 * measurements for the location and route from the repository. Both paths feed groups of point
 * data through CreateViewModels, which orders them, looks up alarm thresholds and formats value,
 * unit and gauge range. A sensor disconnect leads into a reconnect dialog that tries to find a
 * sensor again and retakes the last measurement.
 */
#pragma warning disable CS0105 // Using directive appeared previously in this namespace
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;

namespace BrilaNor.Core.Presenters
{
    public class MeasurementLocationDataPresenter : IPresenterLifecycleAsync
    {
        private readonly ICollectedDataView view;
        private readonly IMeasurementLocationService measurementLocationService;
        private readonly ISQLiteMeasurementRepository measurementRepository;
        private readonly IAlarmService alarmService;

        /// <summary>
        /// Read once at construction, so a change to the unit setting while this presenter lives
        /// does not affect its conversion or alarm lookups.
        /// </summary>
        private readonly bool isMetric;

        /// <summary>
        /// Used both to look up alarm thresholds per point and to load or delete this location's
        /// measurements for the route.
        /// </summary>
        private readonly string routeId;
        /// <summary>
        /// Cast with as, so it is null when the payload's MultiNode is not a MeasurementLocation;
        /// InitView, LoadMeasurements and DeleteTapped all need it to be set.
        /// </summary>
        private readonly MeasurementLocation measurementLocation;
        /// <summary>
        /// Chooses live mode (service events and progress) over stored mode (repository load in
        /// Populate) for the whole life of the presenter.
        /// </summary>
        private readonly bool useMeasurementLocationService;

        private readonly IFindSensorsService findSensorsService;
        private readonly Foundation.ILogger logger;
        private readonly Sensor.Services.IMainThreadScheduler mainThreadScheduler;
        private readonly IQuickCollectWorkaroundSettings workaroundSettings;

        /// <summary>
        /// All services and both payloads are resolved here from the container, so they must be
        /// registered before the presenter is created.
        /// </summary>
        public MeasurementLocationDataPresenter(ICollectedDataView view, bool useMeasurementLocationService)
        {
            this.view = view;
            this.useMeasurementLocationService = useMeasurementLocationService;

            measurementLocationService = CoreIocContainer.Resolve<IMeasurementLocationService>();
            isMetric = CoreIocContainer.Resolve<IAppSettings>().UseMetricUnit;
            alarmService = CoreIocContainer.Resolve<IAlarmService>();
            measurementRepository = CoreIocContainer.Resolve<ISQLiteMeasurementRepository>();

            routeId = CoreIocContainer.Resolve<BrilaNor.Core.Models.IPointsPagePayload>().RouteId;
            measurementLocation = CoreIocContainer.Resolve<IVibrationPointPayload>().MultiNode as MeasurementLocation;

            findSensorsService = CoreIocContainer.Resolve<IFindSensorsService>();
            logger = CoreIocContainer.Resolve<Foundation.ILogger>();
            mainThreadScheduler = CoreIocContainer.Resolve<Sensor.Services.IMainThreadScheduler>();
            workaroundSettings = CoreIocContainer.Resolve<IQuickCollectWorkaroundSettings>();
        }

        public async void CancelButtonTapped()
        {
            // Disabled before the await so a second tap cannot start another cancel while the
            // first is running; the view closes only after the service has finished cancelling.
            view.DisableCancelButton();
            await measurementLocationService.CancelMeasurement();
            view.Close(CollectedDataViewAction.None);
        }

        public void CloseButtonTapped()
        {
            view.Close(CollectedDataViewAction.None);
        }

        /// <summary>
        /// Yields null when no sensor id was recorded, when the search finds nothing, or when the
        /// result is not an IQuickCollectSensor. The factory wraps any device found in a
        /// QuickCollectSensor that shares this presenter's scheduler, logger and workaround
        /// settings.
        /// </summary>
        private async Task<IQuickCollectSensor> ReconnectToSensorOrDefault(Guid? lastUsedSensorId)
        {
            IQuickCollectSensor found = null;

            if (lastUsedSensorId.HasValue)
            {
                found = await findSensorsService.FindSensorById(lastUsedSensorId.Value, device => {
                    return new QuickCollectSensor(device, mainThreadScheduler, logger, workaroundSettings, "");
                }) as IQuickCollectSensor;
            }

            return found;
        }

        public async void RetakeButtonTapped()
        {
            // With no fully connected sensor nothing happens and the retake button stays enabled.
            var sensor = await findSensorsService.GetFullyConnectedQuickCollectSensor();
            if (sensor != null)
            {
                // Disabled before the retake starts so repeated taps do not queue more retakes.
                view.SetRetakeButtonEnabled(false);
                await RetakeMeasurement(sensor);
            }
        }

        private async Task RetakeMeasurement(IQuickCollectSensor sensor)
        {
            // A retake is ignored while the service is still measuring, so the header and buttons
            // are left as they are. Otherwise the view is cleared of the failure state, and the
            // service events that follow drive the rest of the screen.
            if (!measurementLocationService.IsMeasuring)
            {
                view.SetCollectionFailedHeaderVisible(false);
                view.HideButtons();
                await measurementLocationService.RetakeLastMeasurement(sensor);
            }
        }

        // Used for simultaneous setup
        private void OnMeasurementStarted(int current, int total, List<MeasurementType> measurementTypes)
        {
            // More than one type means a simultaneous run and gets the combined title. With one
            // type SingleOrDefault returns it; an empty list yields the enum's default value.
            XString typeString;
            if (measurementTypes.Count > 1)
            {
                typeString = TK.MeasurementTypes.MeasurementTypeQuickCollect3in1;
            }
            else
            {
                var type = measurementTypes.SingleOrDefault();
                typeString = type.ToXString();
            }

            // With current 2 and total 3 the text is "2/3"; a total of 0 gives empty progress
            // text.
            view.SetProgress(total > 0 ? $"{current}/{total}" : string.Empty, typeString);
        }

        /// <summary>
        /// Comparison delegate for List.Sort, ordering by measurement type only.
        /// </summary>
        private int ByQuickCollectOrder(MeasurementLocationPointData m1, MeasurementLocationPointData m2)
        {
            return MeasurementTypeUtils.CompareByQuickCollectOrder(m1.MeasurementType, m2.MeasurementType);
        }

        private async Task<List<MeasurementViewModel>> CreateViewModels(List<MeasurementLocationPointData> measurements)
        {
            // Returns one cell per supported successful or failed measurement, or a single
            // combined failed cell for a multi-measurement group with any failure.
            var cellData = new List<MeasurementViewModel>();

            // Sorted on a copy so the caller's list keeps its order.
            var sortedMeasurements = new List<MeasurementLocationPointData>(measurements);
            sortedMeasurements.Sort(ByQuickCollectOrder); // Some measurements may finish in a different order

            if (sortedMeasurements.Count() > 1)
            {
                // For a group such as Acceleration ok and Velocity failed, the whole group
                // collapses into one failed 3-in-1 cell and no values are shown.
                if (sortedMeasurements.Any(m => m.Failed))
                {
                    cellData.Add(new MeasurementViewModel { Failed = true, Title = TK.MeasurementTypes.MeasurementTypeQuickCollect3in1 });
                    return cellData;
                }
            }

            foreach (var measurement in sortedMeasurements)
            {
                if (measurement.Failed)
                {
                    cellData.Add(new MeasurementViewModel { Failed = true, Title = measurement.MeasurementType.ToXString() });
                }
                else
                {
                    // The threshold is fetched per measurement from its point, route, type and
                    // unit system; it may be null, which leaves the cell without alarm level or
                    // gauge range.
                    var alarm = await alarmService.GetAlarmThreshold(measurement.Measurement.PointId, routeId, measurement.Measurement.Type, isMetric);

                    // Measurement types that TryGetValueAndUnit does not handle produce no cell
                    // and are left out of the group without notice.
                    if (CreateMeasurementViewModel(measurement.Measurement, alarm, out var vm))
                    {
                        cellData.Add(vm);
                    }
                }
            }
            return cellData;
        }

        private async void SetMeasurements(List<List<MeasurementLocationPointData>> measurements)
        {
            // Builds the groups concurrently; Task.WhenAll returns results in input order, so
            // groups keep their order on screen.
            var allMeasurements = new List<List<MeasurementViewModel>>(await Task.WhenAll(measurements.Select(CreateViewModels)));

            view.SetMeasurements(allMeasurements);
            // Uses IsMeasuring as it is after the alarm lookups complete, not as it was when the
            // method was called.
            view.ShowProgressAnimation(measurementLocationService.IsMeasuring);
        }

        /// <summary>
        /// Puts the view into the in-progress state: empty list, cancel available, no failure
        /// header or retake, spinner running.
        /// </summary>
        private void OnMeasurementLocationReset()
        {
            view.SetMeasurements(new List<List<MeasurementViewModel>>());
            view.ShowCancelButton(true);
            view.SetCollectionFailedHeaderVisible(false);
            view.SetRetakeButtonEnabled(false);
            view.HideButtons();
            view.ShowProgressAnimation(true);
        }

        private async void OnMeasurementReceived(List<MeasurementLocationPointData> measurement)
        {
            // Appended only after its alarm lookups complete, as this handler is async void and
            // the event raiser does not wait for it.
            var viewModels = await CreateViewModels(measurement);
            view.AppendMeasurement(viewModels);
        }

        private void OnMeasurementFailed()
        {
            // Failure state: cancel hidden, retake shown and enabled, spinner stopped.
            view.ShowCancelButton(false);
            view.SetCollectionFailedHeaderVisible(true);
            view.ShowRetakeMeasurementsButton();
            view.SetRetakeButtonEnabled(true);
            view.ShowProgressAnimation(false);

            // The status error dialog is shown only when the service reports such an error; other
            // failures show just the header and retake button.
            if (measurementLocationService.QcIcpStatusError != null)
            {
                QcIcpErrorDialogs.DisplayErrorDialog(measurementLocationService.QcIcpStatusError, view);
            }
        }

        private void OnSensorDisconnected()
        {
            // Unlike the other handlers, this one moves its view updates and the reconnect flow
            // onto the main thread before touching the view.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                view.ShowCancelButton(false);
                view.ShowProgressAnimation(false);
                ReconnectAndRetake();
            });
        }

        private void OnMeasurementLocationFinished()
        {
            view.ShowCancelButton(false);
            view.ShowDeleteAndContinueButtons();
            view.ShowProgressAnimation(false);
        }

        private void ReconnectAndRetake()
        {
            // For this sensor type the user is sent to the devices tab to connect manually, and
            // retake is re-enabled so the measurement can be started from here afterwards.
            if (measurementLocationService.LastUsedSensorIsCMDT392)
            {
                // The quickcollect 3-in-1 device cannot connect serially
                view.ShowAlertToConnectToSensor(() =>
                {
                    view.ShowRetakeMeasurementsButton();
                    view.GoToDevicesTab();
                    view.SetRetakeButtonEnabled(true);
                });
                return;
            }

            // The callback runs when the reconnect dialog is accepted; it clears the list and
            // buttons before looking for a sensor so stale results are not shown during the
            // attempt.
            view.ShowReconnectDialog(async () =>
            {
                view.SetMeasurements(new List<List<MeasurementViewModel>>());
                view.HideButtons();
                view.SetCollectionFailedHeaderVisible(false);

                // An already fully connected sensor is preferred; only when none exists is the
                // last used sensor looked up by id.
                var sensor = await findSensorsService.GetFullyConnectedQuickCollectSensor();

                if (sensor == null)
                {
                    // The connecting label is shown only for the duration of the reconnect attempt
                    // and hidden whatever its result.
                    view.SetReconnectSensorLabelVisible(true, TK.Points.ConnectingTo(measurementLocationService.LastUsedSensorName));
                    sensor = await ReconnectToSensorOrDefault(measurementLocationService.LastUsedSensorId);
                    view.SetReconnectSensorLabelVisible(false, null);
                }

                if (sensor == null)
                {
                    view.ShowAlertToConnectToSensor(() =>
                    {
                        view.ShowRetakeMeasurementsButton();
                        view.GoToDevicesTab();
                        // The selected sensor not being available, 
                        // or being incorrect should be handled elsewhere for now:
                        // The list of sensors can be refreshed and other sensors can be selected
                    });
                    return;
                }

                // Goes through RetakeMeasurement, so this is also skipped if the service is still
                // measuring.
                await RetakeMeasurement(sensor);
            });
        }

        public void ConnectListeners()
        {
            // Subscriptions exist only in live mode; stored mode never hears service events.
            if (useMeasurementLocationService)
            {
                measurementLocationService.OnMeasurementLocationReset += OnMeasurementLocationReset;
                measurementLocationService.OnMeasurementReceived += OnMeasurementReceived;
                measurementLocationService.OnMeasurementStarted += OnMeasurementStarted;
                measurementLocationService.OnFailed += OnMeasurementFailed;
                measurementLocationService.OnSensorDisconnected += OnSensorDisconnected;
                measurementLocationService.OnFinished += OnMeasurementLocationFinished;
            }
        }

        public void DisconnectListeners()
        {
            // Removes the same method groups that ConnectListeners added; while they stay
            // subscribed the service holds a reference to this presenter and its handlers keep
            // updating the view.
            if (useMeasurementLocationService)
            {
                measurementLocationService.OnMeasurementLocationReset -= OnMeasurementLocationReset;
                measurementLocationService.OnMeasurementReceived -= OnMeasurementReceived;
                measurementLocationService.OnMeasurementStarted -= OnMeasurementStarted;
                measurementLocationService.OnFailed -= OnMeasurementFailed;
                measurementLocationService.OnSensorDisconnected -= OnSensorDisconnected;
                measurementLocationService.OnFinished -= OnMeasurementLocationFinished;
            }
        }

        public void InitView()
        {
            // Needs measurementLocation, so the payload must hold a MeasurementLocation by the
            // time the view is initialised.
            view.SetTitle(measurementLocation.Name);

            if (useMeasurementLocationService)
            {
                // Progress is read before the collected measurements so the in-progress branch can
                // replay the started state.
                measurementLocationService.GetProgress(out int current, out int total, out var measurementTypes);
                var measurements = measurementLocationService.GetCollectedMeasurements(out bool measurementFinished, out bool measurementFailed);

                // Replays the service's current state through the same handlers the events use, so
                // a view opened mid-collection matches one that saw every event. Failure takes
                // precedence when both flags are set.
                if (measurementFailed)
                {
                    OnMeasurementFailed();
                }
                else if (measurementFinished)
                {
                    OnMeasurementLocationFinished();
                }
                else // Measurements are in progress, have not failed nor finished
                {
                    OnMeasurementLocationReset();
                    OnMeasurementStarted(current, total, measurementTypes);
                }

                // Not awaited, as SetMeasurements is async void; the list reaches the view after
                // its alarm lookups finish, possibly after InitView returns.
                SetMeasurements(measurements);
            }
            else
            {
                view.ShowCancelButton(false);
            }

            // Shared prefix for the automation ids of the four buttons.
            var idBase = "MeasurementLocationData";

            view.SetAutomationIds(
                idBase + ".button_retake",
                idBase + ".button_delete",
                idBase + ".button_continue",
                idBase + ".button_close"
            );
        }

        public async Task<bool> Populate()
        {
            // Only stored mode loads here; live mode gets its data in InitView and from events.
            // The result is true in both modes.
            if (!useMeasurementLocationService)
            {
                view.SetMeasurements(await LoadMeasurements());
                view.ShowDeleteAndContinueButtons();
            }
            return true;
        }

        private async Task<List<List<MeasurementViewModel>>> LoadMeasurements()
        {
            var measurements = await measurementRepository.GetMeasurements(measurementLocation, new RouteId(routeId));
            // Measurements flagged SkipUpload are never displayed.
            measurements = measurements.Where(m => !m.SkipUpload).ToList();

            // One group per sub node of the location, holding the first stored measurement for
            // each of its nodes matched by PointId. Nodes with no measurement are dropped and
            // empty groups removed, so a sub node with measured nodes A and B and another with
            // only unmeasured C yield one group of two.
            return new List<List<MeasurementViewModel>>(await Task.WhenAll(measurementLocation.SubNodes.Select(multiNode => multiNode.Nodes.Select(node => measurements.FirstOrDefault(m => m.PointId == node.Id))
                                                                                                                                        .Where(measurement => measurement != null)
                                                                                                                                        .Select(measurement => new MeasurementLocationPointData(measurement, null)).ToList())
                                                                                                              .Where(group => group.Any())
                                                                                                              .ToList()
                                                                                                              .Select(CreateViewModels)));
        }

        private bool CreateMeasurementViewModel(IMeasurement measurement, AlarmThreshold alarmThreshold, out MeasurementViewModel measurementViewModel)
        {
            // Unsupported types return false with a null view model, and the caller skips them.
            if (!TryGetValueAndUnit(measurement, isMetric, out var value, out var unit))
            {
                measurementViewModel = null;
                return false;
            }

            var alarmLevel = ThresholdLevelFromAlarmThreshold(alarmThreshold, value);

            var shouldRangeContainNegativeValues = CoreGaugeBase.ShouldRangeContainNegativeValues(measurement.Type);

            // Without a threshold the gauge range stays 0 to 0.
            var minGaugeValue = 0.0;
            var maxGaugeValue = 0.0;
            if (alarmThreshold != null)
            {
                // Whether the range may go below zero depends only on the measurement type.
                CoreGaugeBase.CalculateGaugeRange(alarmThreshold, value, out minGaugeValue, out maxGaugeValue, allowNegativeValues: shouldRangeContainNegativeValues);
            }

            measurementViewModel = new MeasurementViewModel
            {
                AlarmThreshold = alarmThreshold,
                AlarmLevel = alarmLevel,
                NumericValue = value,
                StringValue = measurement.Type == MeasurementType.Temperature ? $"{value:0.#} {unit}" : $"{value:0.###} {unit}",
                Title = measurement.Type.ToXString(),
                MinGaugeValue = minGaugeValue,
                MaxGaugeValue = maxGaugeValue
            };

            return true;
        }

        public void DeleteTapped()
        {
            // Deletion runs only on confirmation and goes through the measurement location service
            // in both modes; the view closes with the deleted action only after the delete has
            // been awaited.
            view.ConfirmDeleteMeasurements(async confirmed =>
            {
                if (confirmed)
                {
                    await measurementLocationService.DeleteMeasurements(measurementLocation, new RouteId(routeId));
                    view.Close(CollectedDataViewAction.MeasurementDeleted);
                }
            });
        }

        public void ContinueTapped()
        {
            view.Close(CollectedDataViewAction.ContinueToNextPoint);
        }

        /// <summary>
        /// Acceleration, both envelope types and velocity read the signature overall value, and
        /// temperature reads a plain numeric value; the measurement must implement the matching
        /// interface for its type. Any other type gives false, 0 and a null unit.
        /// </summary>
        private static bool TryGetValueAndUnit(IMeasurement measurement, bool isMetric, out double value, out string unit)
        {
            switch (measurement.Type)
            {
                case MeasurementType.Acceleration:
                    value = (measurement as ISignatureMeasurement).Overall;
                    unit = "g";
                    return true;
                case MeasurementType.Envelope2:
                case MeasurementType.Envelope3:
                    value = (measurement as ISignatureMeasurement).Overall;
                    unit = "gE";
                    return true;
                case MeasurementType.Temperature:
                    value = (measurement as INumericValueMeasurement).Value;
                    // The converted value is used only when the converter returns a non-null
                    // double; otherwise the Celsius value and unit are kept even in imperial mode.
                    if (!isMetric && MetricImperialConverter.CelciusToFahrenheit(value) is double fValue)
                    {
                        value = fValue;
                        unit = "°F";
                    }
                    else
                    {
                        unit = "°C";
                    }
                    return true;
                case MeasurementType.Velocity:
                    value = (measurement as ISignatureMeasurement).Overall;
                    // As with temperature, a null conversion falls back to the metric value with
                    // mm/s.
                    if (!isMetric && MetricImperialConverter.MillimeterToInch(value) is double inchValue)
                    {
                        value = inchValue;
                        unit = "in/s";
                    }
                    else
                    {
                        unit = "mm/s";
                    }
                    return true;
            }

            value = 0.0;
            unit = null;
            return false;
        }

        /// <summary>
        /// Maps the alarm status of the value to a display level; a null threshold, or a status
        /// other than good, alert or danger, gives None.
        /// </summary>
        private static ThresholdLevels ThresholdLevelFromAlarmThreshold(AlarmThreshold alarmThreshold, double value)
        {
            var thresholdLevel = ThresholdLevels.None;

            if (alarmThreshold != null)
            {
                var alarmStatus = AlarmStatusUtils.GetAlarmStatus(alarmThreshold, value);
                switch (alarmStatus)
                {
                    case AlarmStatus.GOOD:
                        thresholdLevel = ThresholdLevels.Good;
                        break;
                    case AlarmStatus.ALERT:
                        thresholdLevel = ThresholdLevels.Alert;
                        break;
                    case AlarmStatus.DANGER:
                        thresholdLevel = ThresholdLevels.Danger;
                        break;
                };
            }

            return thresholdLevel;
        }
    }
}
