/*
 * Shows the result of one full QuickCollect measurement and can email it. The constructor copies
 * the FFT data, the three thresholds and the sensor details from the payload filled by the live
 * reading screen, then sets up the gauges. InitView does nothing without FFT data; otherwise it
 * shows the collection time and fills the velocity, gE and temperature status, converting velocity
 * and temperature to imperial when the app is not metric. SendEmailTapped loads the active user's
 * stand-alone machine once, grades overall gE and velocity against the machine's own ranges, and
 * passes the built email to the email service, reporting any exception as a failure.
 */
using Foundation;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Utils.EmailBuilder;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Services;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public class LiveReadingResultsPresenter
    {
        public static XString Title => TK.LiveReading.LiveReadingTitle;

        private ILiveReadingResultsView view;
        private ILogger logger;
        private IEmailService emailService;
        private IFindSensorsService sensorService;
        private ISQLiteObjectRepository objectRepository;
        /// <summary>
        /// This stays null until SendEmailTapped loads it, and is reused on later taps once it has
        /// been found.
        /// </summary>
        private StandAloneModeMachine machine;
        private ISessionUserService userService;
        private IAppSettings appSettings;

        private QuickCollectFFTData fftData;
        private AlarmThreshold velocityThreshold;
        private AlarmThreshold temperatureThreshold;
        private AlarmThreshold geThreshold;
        private SensorInfo sensorInfo;

        private CoreLevelGauge velocityLevelGauge;
        private CoreLevelGauge geLevelGauge;
        private CoreLevelGauge tempLevelGauge;

        private IARMCSVEmailBuilder emailBuilder;

        public LiveReadingResultsPresenter(ILiveReadingResultsView view, 
            CoreLevelGauge velocityGauge, 
            CoreLevelGauge geGauge, 
            CoreLevelGauge tempGauge)
        {
            this.view = view;
            velocityLevelGauge = velocityGauge;
            geLevelGauge = geGauge;
            tempLevelGauge = tempGauge;
            emailService = CoreIocContainer.Resolve<IEmailService>();
            emailBuilder = CoreIocContainer.Resolve<IARMCSVEmailBuilder>();
            sensorService = CoreIocContainer.Resolve<IFindSensorsService>();
            objectRepository = CoreIocContainer.Resolve<ISQLiteObjectRepository>();
            userService = CoreIocContainer.Resolve<ISessionUserService>();
            appSettings = CoreIocContainer.Resolve<IAppSettings>();

            logger = CoreIocContainer.Resolve<ILogger>();
            // grab data from previous view
            var payload = CoreIocContainer.Resolve<ILiveReadingResultsPayload>();
            fftData = payload.FFTData;
            velocityThreshold = payload.VelocityThreshold;
            temperatureThreshold = payload.TemperatureThreshold;
            geThreshold = payload.GeThreshold;
            sensorInfo = payload.SensorInfo;

            SetupGauges();
        }

        public void InitView()
        {
            // Without FFT data the view is left untouched, including its automation id prefix.
            if (fftData == null)
                return;

            // update timestamp
            var timestamp = DateTimeUtils.ToBrilaNorDateTimeFormat(fftData.MeasurementTimeStamp.LocalDateTime);
            view.OnUpdateTimeStamp(TK.LiveReading.Collected, timestamp);

            // populate values
            SetupVelocityValues();
            SetupGeValues();
            SetupTempValues();

            view.SetAutomationIdPrefix("LiveReadingResults");
        }

        public void CloseTapped()
        {
            view.OnCloseTapped();
        }

        public async Task SendEmailTapped()
        {
            // A failed lookup leaves machine null, so the next tap tries the repository again.
            if (machine == null)
            {
                var machineEntity = await FetchMachineFromRepo();
                machine = machineEntity?.StandAloneModeMachine;
            }

            try
            {
                // Alarm levels here come from the machine's ranges and the raw FFT values, not
                // from the thresholds copied out of the payload.
                var email = emailBuilder.Build(
                        fftData,
                        machine,
                        GetAlarmLevelForMeasurement(fftData.OverallGe, machine.AccelerationEnvelopeThresholds),
                        GetAlarmLevelForMeasurement(fftData.OverallVelocity, machine.VelocityThresholds),
                        sensorInfo.Serial,
                        sensorInfo.Name,
                        sensorInfo.FirmwareRevision,
                        sensorInfo.Mk24CoreFirmwareRevision);

                await emailService.ComposeEmail(email.Title, email.Body, email.Attachments);
            }
            catch (Exception e)
            {
                // Every exception from building or composing the email is logged with its message
                // and turned into the same failure message on the view.
                logger.WithParam("message", e.Message).Error(e, "Could not send email");
                view.OnEmailFailed(TK.ErrorOccurred, TK.LiveReading.SendEmailFailed);
            }
        }

        private AlarmStatus GetAlarmLevelForMeasurement(double value, AlarmRanges? alarmRanges)
        {
            // Both high limits must be present, otherwise the result is NOT_CONFIGURED. The low
            // limits are not used.
            if (alarmRanges is not { OuterHigh: not null, InnerHigh: not null })
                return AlarmStatus.NOT_CONFIGURED;
            // With OuterHigh 10 and InnerHigh 6, a value of 10 or more gives DANGER, 7 gives ALERT
            // and 5 gives GOOD.
            if (value >= alarmRanges.OuterHigh)
                return AlarmStatus.DANGER;
            else if (value >= alarmRanges.InnerHigh)
                return AlarmStatus.ALERT;
            return AlarmStatus.GOOD;
        }

        private void SetupVelocityValues()
        {
            // overall velocity
            var overallVelocity = appSettings.UseMetricUnit ? fftData.OverallVelocity : MetricImperialConverter.MetricRmsToImperialPeak(fftData.OverallVelocity);

            // threshold
            var velocityThresholdTemp = new AlarmThreshold
            {
                OuterHigh = velocityThreshold.OuterHigh,
                InnerHigh = velocityThreshold.InnerHigh
            };

            // Whether ranges are set is judged from the unconverted copy. The same result decides
            // both gauge setup and gauge visibility below.
            var velocityRange = velocityThresholdTemp.FromAlarm();

            // set gauge
            if (velocityRange.IsSet())
            {
                if (!appSettings.UseMetricUnit)
                {
                    // The conversion reads from the payload threshold, so velocityThreshold itself
                    // is never changed.
                    velocityThresholdTemp.OuterHigh = MetricImperialConverter.MetricRmsToImperialPeak(velocityThreshold.OuterHigh);
                    velocityThresholdTemp.InnerHigh = MetricImperialConverter.MetricRmsToImperialPeak(velocityThreshold.InnerHigh);
                }

                SetupGaugeThresholds(velocityLevelGauge, ref velocityThresholdTemp);
                velocityLevelGauge.GaugeValue = overallVelocity;
            }

            // velocity values
            var velocityUnits = appSettings.UseMetricUnit ? TK.LiveReading.MmPerSec : TK.LiveReading.InPerSec;
            // When no ranges are set the status is still shown, graded against the unconverted
            // copy, and only the gauge is hidden.
            var overallVelocityDisplay = string.Format("{0:0.###}", overallVelocity);
            view.OnUpdateVelocityStatus(
                overallVelocityDisplay,
                velocityUnits,
                LiveReadingHelpers.LevelFromThreshold((float)overallVelocity, velocityThresholdTemp.FromAlarm())
            );
            view.OnShowVelocityGauge(velocityRange.IsSet());
        }

        private void SetupGeValues()
        {
            // threshold
            var geThresholdTemp = new AlarmThreshold
            {
                OuterHigh = geThreshold.OuterHigh,
                OuterLow = geThreshold.OuterLow,
                InnerHigh = geThreshold.InnerHigh,
                InnerLow = geThreshold.InnerLow
            };

            var geRange = geThresholdTemp.FromAlarm();

            // set gauge
            if (geRange.IsSet())
            {
                SetupGaugeThresholds(geLevelGauge, ref geThresholdTemp);
                geLevelGauge.GaugeValue = fftData.OverallGe;
            }

            // ge values
            var overallGeDisplay = string.Format("{0:0.###}", fftData.OverallGe);
            view.OnUpdateGeStatus(overallGeDisplay, TK.LiveReading.GeUnit, LiveReadingHelpers.LevelFromThreshold((float)fftData.OverallGe, geThresholdTemp.FromAlarm()));
            view.OnShowGeGauge(geRange.IsSet());
        }

        private void SetupTempValues()
        {
            // temp
            var temperature = appSettings.UseMetricUnit ? fftData.Temperature : MetricImperialConverter.CelciusToFahrenheit(fftData.Temperature);

            // threshold
            if (temperatureThreshold?.InnerHigh > 0 && temperatureThreshold.OuterHigh != null)
            {
                // temperature threshold
                var tempThresholdTemp = new AlarmThreshold
                {
                    OuterHigh = temperatureThreshold.OuterHigh,
                    InnerHigh = temperatureThreshold.InnerHigh,
                };

                if (!appSettings.UseMetricUnit)
                {
                    tempThresholdTemp.OuterHigh = MetricImperialConverter.CelciusToFahrenheit(temperatureThreshold.OuterHigh);
                    tempThresholdTemp.InnerHigh = MetricImperialConverter.CelciusToFahrenheit(temperatureThreshold.InnerHigh);
                }

                // set gauge
                SetupGaugeThresholds(tempLevelGauge, ref tempThresholdTemp);
                tempLevelGauge.GaugeValue = temperature;

                // temperature values
                var tempUnits = appSettings.UseMetricUnit ? TK.LiveReading.TemperatureCelciusSign : TK.LiveReading.TemperatureFahrenheitSign;
                var temperatureDisplay = string.Format("{0:0.#}", temperature);
                view.OnUpdateTempStatus(temperatureDisplay, tempUnits, LiveReadingHelpers.LevelFromThreshold((float)temperature, tempThresholdTemp.FromAlarm()));
                view.OnShowTempGauge(true);
            }
            else
            {
                view.OnShowTempGauge(false);
            }
        }

        private void SetupGauges()
        {
            // setup gauges
            velocityLevelGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
            geLevelGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
            tempLevelGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
            velocityLevelGauge.OnlyShowThresholdLabels = true;
            geLevelGauge.OnlyShowThresholdLabels = true;
            tempLevelGauge.OnlyShowThresholdLabels = true;
        }

        /// <summary>
        /// Callers guard this with IsSet or InnerHigh &gt; 0 and a set OuterHigh. A null OuterHigh makes the cast to
        /// double throw.
        /// </summary>
        private void SetupGaugeThresholds(CoreLevelGauge gauge, ref AlarmThreshold threshold)
        {
            gauge.MinValue = 0;
            // For example, OuterHigh 10 gives MaxValue 12, which leaves 20% of the scale above the
            // outer limit.
            gauge.MaxValue = (double)(threshold.OuterHigh * 1.2);
            gauge.AlarmThreshold = threshold;
            gauge.GaugeValue = 0;
            gauge.InvalidateSurfaceAction?.Invoke();
        }

        private async Task<StandAloneModeMachineObjectEntity> FetchMachineFromRepo()
        {
            // With no active user, or a user without an email, there is nothing to look up, and
            // SendEmailTapped keeps machine null.
            if (userService.ActiveUser == null || string.IsNullOrEmpty(userService.ActiveUser.Email))
                return null;

            return await objectRepository.GetStandAloneMachine(userService.ActiveUser.Email);
        }
    }
}
