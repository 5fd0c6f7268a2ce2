/*
 * Writes one FFT spectrum, gE or velocity, to a CSV file in the local application data folder and
 * returns that folder and the file name. GetCsvFile stores the file type, unit choice, machine ID
 * and alarm status in fields, and every later step reads them. The file name is rebuilt from those
 * fields on each read of FullPath. The steps run as a fixed chain: delete any old file, overwrite
 * it with the header, append the X,Y rows, then report the path. The header must therefore come
 * before the rows. Null input or any caught exception gives (null, null).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Utils.CSVGenerator
{
    public class ArmCSVFileGenerator : IARMCSVGenerator
    {
        private bool metric;
        private FileType fileType;
        private string machineId;
        private AlarmStatus alarmStatus;
        private readonly ILogger logger; 

        /// <summary>
        /// Recomputed on every read from the current fields; any file type other than Ge gets the
        /// velocity suffix.
        /// </summary>
        private string FullPath // SpecialFolder needs to be Kept LocalApplicationData.
        {
            get
            {
                if (fileType == FileType.Ge)
                {
                    return GetLocalPath(GetFormattedFileName(geFileName));
                }
                return GetLocalPath(GetFormattedFileName(velocityFileName));
            }
        }

        private readonly string velocityFileName = "_Velocity.csv";
        private readonly string geFileName = "_gE.csv";

        public ArmCSVFileGenerator(ILogger logger)
        {
            this.logger = logger;
        }

        private string GetLocalPath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }

        /// <summary>
        /// Builds "&lt;machine&gt;_Status&lt;state&gt;&lt;suffix&gt;". For example, machine "Pump
        /// 3/A" with ALERT and the gE suffix gives "Pump_3_A_StatusAlert_gE.csv". A null or empty
        /// ID, or a status not listed below, gives the MachineUnknown_StatusUnknown prefix.
        /// </summary>
        private string GetFormattedFileName(string fileName)
        {
            if (string.IsNullOrEmpty(machineId))
            {
                return "MachineUnknown_StatusUnknown" + fileName;
            }

            // Slashes would otherwise add a directory level to the path. The cleaned ID is written
            // back to the field, so the header written afterwards shows the underscored ID too.
            machineId = machineId.Replace(" ", "_").Replace("/", "_");

            switch (alarmStatus)
            {
                case AlarmStatus.GOOD:
                    return machineId + "_StatusGood" + fileName;
                case AlarmStatus.ALERT:
                    return machineId + "_StatusAlert" + fileName;
                case AlarmStatus.DANGER:
                    return machineId + "_StatusDanger" + fileName;
                case AlarmStatus.NOT_CONFIGURED:
                case AlarmStatus.NO_DATA:
                    return machineId + "_StatusUnknown" + fileName;
                default:
                    return "MachineUnknown_StatusUnknown" + fileName;
            }
        }

        /// <summary>
        /// Opens the file with append off, so it replaces any content and must run before WriteXY.
        /// A missing max frequency or line count is logged and thrown, and GetCsvFile's general
        /// catch turns that into (null, null).
        /// </summary>
        private ArmCSVFileGenerator WriteHeaderData(string detection, string yAxisUnit, bool overload, double? maxFreq, int? nrOfLines, double rpm, double overall)
        {
            if (!maxFreq.HasValue || !nrOfLines.HasValue)
            {
                logger.Error($"Invalid header data, maxFreq: {maxFreq} nrOfLines: {nrOfLines}");
                throw new Exception($"Invalid header data, maxFreq: {maxFreq} nrOfLines: {nrOfLines}");
            }

            using (StreamWriter w = new StreamWriter(FullPath, false, Encoding.UTF8))
            {
                // Empty values are required to ensure the upload site works
                // Unit and sensortype is hardcoded in our case.
                string sensor = (fileType == FileType.Ge) ? "gE" : metric ? "mm/s" : "in/s";
                // Invariant culture keeps dots as decimal points; for example, 1000.5 stays
                // "1000.5" rather than "1000,5", which would split a CSV cell.
                string csvHeaderData = string.Format(CultureInfo.InvariantCulture, ARMCSVHeaderTemplate.Template,
                    DateTime.Now.ToString("dd MMM yyyy HH.mm.ss"),
                    machineId,
                    overload ? "YES" : "NO",
                    sensor,
                    maxFreq,
                    detection,
                    nrOfLines,
                    yAxisUnit,
                    rpm,
                    overall);
                w.WriteLine(csvHeaderData);
            }
            return this;
        }

        /// <summary>
        /// Appends one row per pair, with X to one decimal and Y to nine; for example, (12.34, 0.5)
        /// becomes "12.3,0.500000000".
        /// </summary>
        private ArmCSVFileGenerator WriteXY(List<SensorDataValuePair> spectrumPairs)
        {
            using (StreamWriter w = new StreamWriter(FullPath, true, Encoding.UTF8))
            {
                foreach (var pair in spectrumPairs)
                {
                    w.WriteLine($"{pair.XAxisValue.ToString("F1", NumberFormatInfo.InvariantInfo)},{pair.YAxisValue.ToString("F9", NumberFormatInfo.InvariantInfo)}");
                }
            }
            return this;
        }

        private ArmCSVFileGenerator ClearExistingFile()
        {
            if (File.Exists(FullPath))
            {
                File.Delete(FullPath);
            }
            return this;
        }

        /// <summary>
        /// Returns the folder and file name separately; the velocity suffix is chosen only for
        /// Velocity and the gE suffix for everything else.
        /// </summary>
        private (string, string) GetFilePath()
        {
            string fileName = fileType == FileType.Velocity ? GetFormattedFileName(velocityFileName) : GetFormattedFileName(geFileName);
            return (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }

        /// <summary>
        /// Both spectra must be present even though only one is written; otherwise, or with no
        /// machine, nothing is written and (null, null) is returned.
        /// </summary>
        public (string, string) GetCsvFile(FileType fileType, bool metric, QuickCollectFFTData fftData, StandAloneModeMachine machine, AlarmStatus alarmStatus)
        {
            if (fftData?.VelocitySpectrum == null || fftData?.GeSpectrum == null ||
                fftData?.VelocitySpectrum.FFTSpectrum == null || fftData?.GeSpectrum.FFTSpectrum == null ||
                machine == null)
            {
                return (null, null);
            }

            this.metric = metric;
            this.fileType = fileType;
            machineId = machine.MachineID;
            this.alarmStatus = alarmStatus;

            try
            {
                // Imperial velocity is converted in place, so the Y values inside fftData stay
                // changed for any later use of the same object.
                List<SensorDataValuePair> spectrum = fileType == FileType.Ge
                    ? fftData.GeSpectrum.FFTSpectrum
                    : metric
                        ? fftData.VelocitySpectrum.FFTSpectrum
                        : ConvertVelocitySpectrumToImperial(fftData.VelocitySpectrum.FFTSpectrum);

                // Max frequency is the X of the last point and the line count is the number of
                // points; for example, 1600 points ending at 1000 Hz give 1000 and 1600. An empty
                // spectrum makes Last throw, and the general catch returns (null, null). Detection
                // is TruePkPk for gE, RMS for metric velocity and Pk for imperial velocity.
                return ClearExistingFile()
                    .WriteHeaderData(
                    fileType == FileType.Ge ? "TruePkPk" : metric ? "RMS" : "Pk",
                    fileType == FileType.Ge ? "gE" : metric ? "Velocity (mm/s)" : "Velocity (in/s)",
                    fftData.Overload,
                    fileType == FileType.Velocity ? fftData.VelocitySpectrum.FFTSpectrum?.Last()?.XAxisValue : fftData.GeSpectrum.FFTSpectrum?.Last()?.XAxisValue,
                    fileType == FileType.Velocity ? fftData.VelocitySpectrum.FFTSpectrum?.Count : fftData.GeSpectrum.FFTSpectrum?.Count,
                    machine.RotationalSpeed ?? 0,
                    fileType == FileType.Velocity ? fftData.OverallVelocity : fftData.OverallGe)
                    .WriteXY(spectrum)
                    .GetFilePath();

            }
            catch (UnauthorizedAccessException ex)
            {
                logger.Error(ex, "Failed generating CSV, 'Access is denied'");
            }
            catch (ArgumentException ex)
            {
                logger.Error(ex, "Failed generating CSV, 'Path is empty'");
            }
            catch (IOException ex)
            {
                logger.Error(ex, "Failed generating CSV, 'invalid syntax for file name, directory name, or volume label'");
            }
            catch (SecurityException ex)
            {
                logger.Error(ex, "Failed generating CSV, 'No permission'");
            }
            catch (Exception ex) // Catch all, shouldn't happen.
            {
                logger.Error(ex, "Failed generating CSV, 'No permission'");
            }

            return (null, null);
        }      

       
        /// <summary>
        /// Overwrites each Y with its imperial peak value and returns the same list, not a copy.
        /// </summary>
        private List<SensorDataValuePair> ConvertVelocitySpectrumToImperial(List<SensorDataValuePair> fFTSpectrum)
        { 
            foreach (var n in fFTSpectrum)
            {
                n.YAxisValue = MetricImperialConverter.MetricRmsToImperialPeak(n.YAxisValue).Value;
            }
            return fFTSpectrum;
        }
    }
}
