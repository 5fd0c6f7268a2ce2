/*
 * Drives the live reading screen. It connects to a QuickCollect sensor, streams overall velocity,
 * gE and temperature into three level gauges and status labels, and on request starts a full
 * measurement whose results go into a shared payload. InitView resolves the sensor, registers this
 * presenter as its callback, starts the overall stream and loads the machine's alarm ranges,
 * converting them to imperial units when the app is not metric. The resulting threshold fields
 * grade each streamed value, and are later handed to the results screen along with the FFT data
 * and sensor details. Connection, error and banner events come back through the interface methods
 * until StopLiveReadings detaches them.
 */
using Foundation;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using ILogger = Foundation.ILogger;

namespace BrilaNor.Core.Presenters.LiveReading
{
    /// <summary>
    /// Receives sensor events through IBluetoothSensorCallback and banner events through
    /// IBannerMessageListener. It registers for banners in the constructor and for sensor events in
    /// SetupSensor, and StopLiveReadings undoes both.
    /// </summary>
    public class LiveReadingPresenter : IBluetoothSensorCallback, IBannerMessageListener
    {
        public static XString Title =>  TK.LiveReading.LiveReadingTitle;

        private ILiveReadingView view;
        private IQuickCollectSensor Sensor { get; set; }
        private IFindSensorsService sensorService;
        private IMachineService machineService;
        private ILogger logger;
        private ILiveReadingResultsPayload resultsPayload;
        private IAppSettings appSettings;
        private IBannerMessageService bannerMessageService;

        /// <summary>
        /// These start as empty AlarmThreshold objects, so overall data arriving before any ranges
        /// are applied still has a threshold to grade against. SetupGaugeThresholds replaces them
        /// through its ref parameter.
        /// </summary>
        private AlarmThreshold velocityThreshold = new AlarmThreshold();
        private AlarmThreshold geThreshold = new AlarmThreshold();
        private AlarmThreshold tempThreshold = new AlarmThreshold();

        private CoreLevelGauge velocityLevelGauge;
        private CoreLevelGauge geLevelGauge;
        private CoreLevelGauge tempLevelGauge;

        /// <summary>
        /// The banner listener is registered here, before InitView runs, so banner events can reach
        /// the view as soon as the presenter exists.
        /// </summary>
        public LiveReadingPresenter(ILiveReadingView view, CoreLevelGauge velocityLevelGauge,
            CoreLevelGauge tempLevelGauge, CoreLevelGauge geLevelGauge)
        {
            this.view = view;
            this.sensorService = CoreIocContainer.Resolve<IFindSensorsService>();
            this.machineService = CoreIocContainer.Resolve<IMachineService>();
            this.logger = CoreIocContainer.Resolve<ILogger>();
            this.resultsPayload = CoreIocContainer.Resolve<ILiveReadingResultsPayload>();
            this.appSettings = CoreIocContainer.Resolve<IAppSettings>();
            this.bannerMessageService = CoreIocContainer.Resolve<IBannerMessageService>();
            this.bannerMessageService.AddListener(this);

            this.velocityLevelGauge = velocityLevelGauge;
            this.tempLevelGauge = tempLevelGauge;
            this.geLevelGauge = geLevelGauge;
        }

        public async Task InitView()
        {
            view.SetAutomationIdPrefix("LiveReading");

            // clear status label values
            view.OnUpdateVelocityStatus(string.Empty, TK.Empty, ThresholdLevels.None);
            view.OnUpdateGeStatus(string.Empty, TK.Empty, ThresholdLevels.None);
            view.OnUpdateTempStatus(string.Empty, TK.Empty, ThresholdLevels.None);

            // setup gauges
            velocityLevelGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
            tempLevelGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
            geLevelGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
            velocityLevelGauge.OnlyShowThresholdLabels = true;
            tempLevelGauge.OnlyShowThresholdLabels = true;
            geLevelGauge.OnlyShowThresholdLabels = true;

            // connect to sensor
            this.Sensor = await sensorService.GetFullyConnectedQuickCollectSensor();
            // A missing sensor skips the setup below. Sensor then stays null, and the
            // null-conditional calls elsewhere in this class do nothing.
            view.OnSensorConnected(Sensor != null);

            // A sensor that is found but already reports Disconnected gets no callback, no overall
            // stream and no thresholds.
            if (Sensor != null && Sensor.CurrentMeasureStatus != QuickCollectConstants.QuickCollectMeasureStatus.Disconnected)
            {
                // The sensor is set up before the machine is fetched, so overall readings may
                // arrive while the thresholds are still the empty defaults.
                SetupSensor();

                // grab thresholds
                var thresholdValues = GetThresholdMapFromMachine(await machineService.GetMachine());
                OnThresholdsReceived(thresholdValues);

                // show banner
                var quickCollectBannerMessage = bannerMessageService.GetCurrentMessage();
                if (quickCollectBannerMessage != null)
                    view.ShowBanner(quickCollectBannerMessage);
            }
        }

        /// <summary>
        /// Unsetting the callback and the banner listener first stops connection, error and banner
        /// events from reaching a view that is going away.
        /// </summary>
        public void StopLiveReadings()
        {
            bannerMessageService.RemoveListener(this);
            Sensor?.UnsetCallback(this);
            Sensor?.StopOverallMeasurement();
        }

        public void CollectDataTapped()
        {
            // The second argument tells the view whether a sensor is present. With no sensor, both
            // sensor calls below are skipped and nothing will hide the indicator.
            view.OnShowProgress(true, Sensor != null);

            // The overall stream is stopped before the all-in-one measurement starts, so the live
            // gauges stop updating during the collection.
            Sensor?.StopOverallMeasurement();

            // Status updates are ignored. The progress indicator is hidden once
            // OnAllInOneData arrives, or when the sensor reports an error or disconnects.
            Sensor?.StartAllInOneMeasurement(
                "liveReading",
                OnAllInOneData,
                status => {},
                null);
        }

        /// <summary>
        /// A missing machine gives an empty map, and OnThresholdsReceived then hides all three
        /// gauges. The ranges are copies, so converting them to imperial leaves the machine's own
        /// limits in metric.
        /// </summary>
        private Dictionary<ThresholdTypes, AlarmRanges?> GetThresholdMapFromMachine(StandAloneModeMachine machine)
        {
            if (machine == null)
                return new Dictionary<ThresholdTypes, AlarmRanges?>();

            return new Dictionary<ThresholdTypes, AlarmRanges?>
            {
                {ThresholdTypes.Velocity, machine.VelocityThresholds?.Copy()},
                {ThresholdTypes.Ge, machine.AccelerationEnvelopeThresholds?.Copy()},
                {ThresholdTypes.Temp, machine.TemperatureThresholds?.Copy()},
            };
        }

        private void SetupSensor()
        {
            // The callback is set before streaming starts, so connection and error events from the
            // stream reach OnConnectionStatus and OnException.
            Sensor?.SetCallback(this);

            // set up callback for overall data
            Sensor?.StartOverallMeasurement(OnOverallData);

            if (Sensor != null)
            {
                // These sensor details are stored in the shared payload for the results screen,
                // which uses them when it builds the email.
                resultsPayload.SensorInfo = new SensorInfo
                {
                    Serial = Sensor.Serial,
                    Name = Sensor.Name,
                    FirmwareRevision = Sensor.FirmwareRevision,
                    Mk24CoreFirmwareRevision = Sensor.Mk24CoreFirmwareRevision,
                };
            }
        }

        private void OnThresholdsReceived(Dictionary<ThresholdTypes, AlarmRanges?> thresholdMap)
        {
            // Only the OuterHigh and InnerHigh limits of velocity and temperature are rewritten.
            // The values are copies made by GetThresholdMapFromMachine. gE is left alone because
            // its status always uses the single GeUnit.
            if (!appSettings.UseMetricUnit)
            {
                // convert metric thresholds to imperial
                if (thresholdMap.TryGetValue(ThresholdTypes.Velocity, out var velocityThresholdTemp) && velocityThresholdTemp.IsSet())
                {
                    velocityThresholdTemp.OuterHigh = MetricImperialConverter.MetricRmsToImperialPeak(velocityThresholdTemp.OuterHigh);
                    velocityThresholdTemp.InnerHigh = MetricImperialConverter.MetricRmsToImperialPeak(velocityThresholdTemp.InnerHigh);
                }

                if (thresholdMap.TryGetValue(ThresholdTypes.Temp, out var tempThresholdTemp) && tempThresholdTemp.IsSet())
                {
                    tempThresholdTemp.OuterHigh = MetricImperialConverter.CelciusToFahrenheit(tempThresholdTemp.OuterHigh);
                    tempThresholdTemp.InnerHigh = MetricImperialConverter.CelciusToFahrenheit(tempThresholdTemp.InnerHigh);
                }
            }

            // A key is missing only when GetThresholdMapFromMachine got no machine. A present key
            // whose ranges are not set still rebuilds the threshold but hides that gauge.
            if (thresholdMap.ContainsKey(ThresholdTypes.Velocity))
            {
                SetupGaugeThresholds(velocityLevelGauge, ref velocityThreshold, thresholdMap[ThresholdTypes.Velocity]);
                view.VelocityGaugeVisibility(thresholdMap[ThresholdTypes.Velocity].IsSet());
            }
            else
            {
                view.VelocityGaugeVisibility(false);
            }

            if (thresholdMap.ContainsKey(ThresholdTypes.Ge))
            {
                SetupGaugeThresholds(geLevelGauge, ref geThreshold, thresholdMap[ThresholdTypes.Ge]);
                view.GeGaugeVisibility(thresholdMap[ThresholdTypes.Ge].IsSet());
            }
            else
            {
                view.GeGaugeVisibility(false);
            }

            if (thresholdMap.ContainsKey(ThresholdTypes.Temp))
            {
                SetupGaugeThresholds(tempLevelGauge, ref tempThreshold, thresholdMap[ThresholdTypes.Temp]);
                view.TempGaugeVisibility(thresholdMap[ThresholdTypes.Temp].IsSet());
            }
            else
            {
                view.TempGaugeVisibility(false);
            }
        }

        private void OnOverallData(QuickCollectOverallData data)
        {
            // The sensor reports metric values. SetThresholdValues converts them to imperial when
            // needed, so they match the thresholds converted in OnThresholdsReceived.
            SetThresholdValues(data.Velocity, data.Ge, data.Temperature);
        }

        private void SetThresholdValues(float velocity, float gE, float temp)
        {
            var velocityUnits = appSettings.UseMetricUnit ? TK.LiveReading.MmPerSec : TK.LiveReading.InPerSec;
            var tempUnits = appSettings.UseMetricUnit ? TK.LiveReading.TemperatureCelciusSign : TK.LiveReading.TemperatureFahrenheitSign;

            if (!appSettings.UseMetricUnit)
            {
                // convert metric values received to imperial
                velocity = (float?)MetricImperialConverter.MetricRmsToImperialPeak(velocity) ?? 0;
                temp = (float?)MetricImperialConverter.CelciusToFahrenheit(temp) ?? 0;
            }

            // velocity
            velocityLevelGauge.GaugeValue = velocity;
            // Three decimals at most, for example 2.34567 shows as "2.346" and 3.0 shows as "3".
            var velocityStatus = $"{velocity:0.###}";
            view.OnUpdateVelocityStatus(velocityStatus, velocityUnits, LiveReadingHelpers.LevelFromThreshold(velocity, velocityThreshold.FromAlarm()));

            // temp
            tempLevelGauge.GaugeValue = temp;
            // One decimal at most, for example 36.27 shows as "36.3".
            var tempStatus = $"{temp:0.#}";
            view.OnUpdateTempStatus(tempStatus, tempUnits, LiveReadingHelpers.LevelFromThreshold(temp, tempThreshold.FromAlarm()));

            // ge
            geLevelGauge.GaugeValue = gE;
            var geStatus = $"{gE:0.###}";
            view.OnUpdateGeStatus(geStatus, TK.LiveReading.GeUnit, LiveReadingHelpers.LevelFromThreshold(gE, geThreshold.FromAlarm()));
        }

        private void SetupGaugeThresholds(CoreLevelGauge gauge, ref AlarmThreshold threshold, AlarmRanges? ranges)
        {
            // The field passed by ref is replaced with a new object, so the value that
            // OnAllInOneData later puts in the payload is the one built here. Null ranges leave
            // all four bounds null.
            threshold = new AlarmThreshold
            {
                Type = ThresholdType.OVERALL_OUT_OF_WINDOW,
                OuterHigh = ranges?.OuterHigh,
                InnerHigh = ranges?.InnerHigh,
                OuterLow = ranges?.OuterLow,
                InnerLow = ranges?.InnerLow,
            };

            gauge.MinValue = 0;
            // The scale runs 20% past the outer high limit, for example OuterHigh 10 gives
            // MaxValue 12. A null OuterHigh gives MaxValue 0.
            gauge.MaxValue = (threshold.OuterHigh * 1.2) ?? 0;
            gauge.AlarmThreshold = threshold;
            gauge.GaugeValue = 0;
            gauge.InvalidateSurfaceAction?.Invoke();
        }

        /// <summary>
        /// Battery level is not shown on this screen.
        /// </summary>
        public void OnBatteryLevel(IBluetoothSensor sensor, int batteryLevel) { }

        public void OnConnectionStatus(IBluetoothSensor sensor, ConnectionStatus status)
        {
            // Only a disconnect is acted on. It hides any progress indicator still waiting for
            // OnAllInOneData and marks the sensor as disconnected.
            if (status == ConnectionStatus.Disconnected)
            {
                view.OnShowProgress(false, Sensor != null);
                view.OnSensorConnected(false);
            }
        }

        public void OnException(IBluetoothSensor sensor, BluetoothDeviceException e)
        {
            // The inner exception is logged when there is one, otherwise the sensor exception
            // itself, along with the sensor's log parameters.
            logger
                .WithParams(e.SensorLogParameters)
                .Warn(e.InnerException ?? e, "Live reading failed");
            view.OnShowProgress(false, Sensor != null);
        }

        private void OnAllInOneData(QuickCollectFFTData data)
        {
            // The payload is filled before OnOpenResultsView is called.
            // LiveReadingResultsPresenter resolves ILiveReadingResultsPayload and reads these
            // values in its constructor.
            resultsPayload.VelocityThreshold = velocityThreshold;
            resultsPayload.GeThreshold = geThreshold;
            resultsPayload.TemperatureThreshold = tempThreshold;
            resultsPayload.FFTData = data;

            // show results
            view.OnShowProgress(false, Sensor != null);
            view.OnOpenResultsView();
        }

        public void OnShowBanner(BannerMessage message)
        {
            view.ShowBanner(message);
        }

        public void OnHideBanner()
        {
            view.HideBanner();
        }
    }
}
