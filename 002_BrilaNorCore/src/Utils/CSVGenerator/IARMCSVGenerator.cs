using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Utils.CSVGenerator
{
    /// <summary>
    /// Selects which measurement the CSV export holds; one file is produced per type.
    /// </summary>
    public enum FileType
    {
        Velocity, 
        Ge
    }
    public interface IARMCSVGenerator
    {
        /// <summary>
        /// Generates the CSV file content and return file name and it's content
        /// </summary>
        /// <param name="fileType">GE or Velocity</param>
        /// <param name="metric">unit</param>
        /// <param name="fftData">measurment values</param>
        /// <param name="machine">machie instance</param>
        /// <param name="alarmStatus">Alarme status</param>
        (string fileName, string content) GetCsvFile(FileType fileType, bool metric, QuickCollectFFTData fftData, StandAloneModeMachine machine, AlarmStatus alarmStatus);
    }
}
