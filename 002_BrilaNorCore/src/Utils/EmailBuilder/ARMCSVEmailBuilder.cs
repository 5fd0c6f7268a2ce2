/*
 * Builds the email for one measurement: a translated title from the worse of the two alarm
 * statuses, an HTML body, and the gE and velocity CSV files as attachments. Build reads the unit
 * choice from app settings and keeps it in a field. GetEmailAttachements then passes that choice
 * to the CSV generator, so attachments must be built after the field is set. Null input, or a
 * missing velocity or temperature, throws. A failed CSV file leaves Attachments null.
 */
using System;
using System.Collections.Generic;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils.CSVGenerator;
using Sensor.Sensors.QuickCollectShared;


namespace BrilaNor.Core.Utils.EmailBuilder
{
    public class ARMCSVEmailBuilder : IARMCSVEmailBuilder
    {
        private readonly IARMCSVGenerator aRMCSVGenerator;
        private readonly ITranslationProvider translationProvider;
        private readonly IAppSettings settings;

        /// <summary>
        /// Set by each Build call and read later in the same call when the attachments are made.
        /// </summary>
        private bool isMetric;

        public ARMCSVEmailBuilder(IARMCSVGenerator aRMCSVGenerator, ITranslationProvider translationProvider) 
        {
            this.aRMCSVGenerator = aRMCSVGenerator;
            this.translationProvider = translationProvider;
            // App settings come from the container at construction rather than through a
            // constructor parameter.
            settings = CoreIocContainer.Resolve<IAppSettings>();
        }

        public Email Build(QuickCollectFFTData fftData, StandAloneModeMachine machine, AlarmStatus geAlarmStatus, AlarmStatus velocityAlarmStatus, string sensorSerialNumber, string sensorName, string bgm113Revision, string mk24Revision)
        {
            if (fftData == null || machine == null)
            {
                throw new ArgumentNullException();
            }

            // The title uses whichever status has the higher numeric enum value.
            string title = Title(WorstStatus(geAlarmStatus, velocityAlarmStatus), machine.MachineID);
            isMetric = settings.UseMetricUnit;

            // Imperial mode applies the same RMS-to-peak conversion the CSV rows use; a null
            // result stops the build with an exception.
            double? velocity = isMetric ? fftData.OverallVelocity : MetricImperialConverter.MetricRmsToImperialPeak(fftData.OverallVelocity);
            if (!velocity.HasValue)
            {
                throw new Exception("No overall velocity value");
            }

            double? temperature = isMetric ? fftData.Temperature : MetricImperialConverter.CelciusToFahrenheit(fftData.Temperature);
            if (!temperature.HasValue)
            {
                throw new Exception("No temp value");
            }

            XString temperatureUnit = isMetric ? TK.LiveReading.TemperatureCelciusSign : TK.LiveReading.TemperatureFahrenheitSign;
            string unit = translationProvider.Translate(temperatureUnit);
            // "0.##" drops trailing zeros, so 21.50 shows as "21.5" and 20.0 as "20".
            string temperatureValue = temperature.Value.ToString("0.##") + " " + unit;

            XString sensorUnit = isMetric ? TK.More.Metric : TK.More.Imperial;
            string sensorUnitTranslated = translationProvider.Translate(sensorUnit);

            string bearingDesignation = 
                string.IsNullOrEmpty(machine.BearingDesignation) ? 
                translationProvider.Translate(TK.CSV.BearingDesignationNotProvided) : 
                machine.BearingDesignation;

            string machineSizeTranslated = translationProvider.Translate(machine.MachineSize.DisplayName());
            string machineMountTranslated = translationProvider.Translate(machine.MachineMount.DisplayName());

            // An unset bore size or speed prints as 0, and the timestamp is shifted to local time
            // before formatting.
            return new Email() { 
                Title = title,
                Body = Body(title,
                            machine.MachineID,
                            velocity.Value,
                            fftData.OverallGe,
                            machine.BoreSize.GetValueOrDefault(),
                            machine.RotationalSpeed.GetValueOrDefault(),
                            machineSizeTranslated,
                            machineMountTranslated,
                            temperatureValue,
                            fftData.MeasurementTimeStamp.ToLocalTime().ToString("d MMM yyyy HH.mm.ss"),
                            sensorName,
                            sensorUnitTranslated,
                            sensorSerialNumber,
                            bgm113Revision,
                            mk24Revision,
                            bearingDesignation),
                Attachments = GetEmailAttachements(geAlarmStatus, velocityAlarmStatus, fftData, machine)
            };               
        }

        /// <summary>
        /// Maps each file name to its folder, so the name is the key. The _gE and _Velocity
        /// suffixes keep the two keys apart. If either file fails the method returns null, and the
        /// email gets no attachments at all, not just one fewer. The gE file is written first, and
        /// the velocity call may then convert the shared spectrum to imperial in place.
        /// </summary>
        private Dictionary<string, string> GetEmailAttachements(AlarmStatus geAlarm, AlarmStatus velAlarm, QuickCollectFFTData quickCollectFFTData, StandAloneModeMachine machine)
        {
            var fileData = new Dictionary<string, string>();
            (string folderGe, string fileNameGe) = aRMCSVGenerator.GetCsvFile(FileType.Ge, isMetric, quickCollectFFTData, machine, geAlarm);
            (string folderVel, string fileNameVel) = aRMCSVGenerator.GetCsvFile(FileType.Velocity, isMetric, quickCollectFFTData, machine, velAlarm);
            if (string.IsNullOrEmpty(folderGe) || string.IsNullOrEmpty(fileNameGe) || string.IsNullOrEmpty(folderVel) || string.IsNullOrEmpty(fileNameVel))
            {
                return null;
            }
            
            fileData.Add(fileNameGe, folderGe);
            fileData.Add(fileNameVel, folderVel);
            return fileData;
        }

        /// <summary>
        /// Produces "&lt;start&gt;: &lt;status&gt; (&lt;id label&gt;: &lt;machine&gt;)" from
        /// translated parts.
        /// </summary>
        private string Title(AlarmStatus status, string machineId)
        {
            string titleStart = translationProvider.Translate(TK.CSV.CSVEmailTitleStart);
            string id = translationProvider.Translate(TK.CSV.CSVEmailMachineId);
            string alarmStatus = translationProvider.Translate(AlarmStatusToString(status));
            return $"{titleStart}: {alarmStatus} ({id}: {machineId})";
         
        }

        private string Body(string title, 
            string machineID, 
            double overallVelocity, 
            double overallGe,
            double boreSize,
            double rpm,
            string machineSize,
            string machineType,
            string temperature,
            string timestamp,
            string sensorName,
            string unit,
            string sensorSerialNumber,
            string bgm113revision,
            string mk24revision,
            string bearingDesignation
            )
        {
            return string.Format(
                ARMCSVEmailBodyHtml.Default, 
                title, 
                machineID, 
                overallVelocity, 
                overallGe, 
                boreSize, 
                rpm, 
                machineSize, 
                machineType, 
                temperature, 
                timestamp,
                sensorName,
                unit,
                sensorSerialNumber,
                bgm113revision,
                mk24revision,
                bearingDesignation
                );
        }

        /// <summary>
        /// ALERT, DANGER and GOOD have their own texts; every other status, such as NO_DATA, uses
        /// the unknown text.
        /// </summary>
        private XString AlarmStatusToString(AlarmStatus status)
        {
            switch (status)
            {
                case AlarmStatus.ALERT: return TK.CSV.StandAloneThresholdAlert;
                case AlarmStatus.DANGER: return TK.CSV.StandAloneThresholdDanger;
                case AlarmStatus.GOOD: return TK.CSV.CSVEmailGoodAlarmStatus;
                default: return TK.CSV.CSVEmailUnknownAlarmStatus;
            }
        }

        /// <summary>
        /// Compares the underlying integers, so the result depends on the enum's numeric order;
        /// equal inputs return that value.
        /// </summary>
        private AlarmStatus WorstStatus(AlarmStatus ge, AlarmStatus vel)
        {
            return (AlarmStatus) Math.Max((int) ge, (int)vel);
        }
    }
}
