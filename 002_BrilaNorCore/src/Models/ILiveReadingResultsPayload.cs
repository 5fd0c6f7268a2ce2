/*
 * A live reading's FFT data, sensor info, and velocity, Ge and temperature alarm thresholds, each
 * optional.
 */
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Models
{
    public interface ILiveReadingResultsPayload
    {
        QuickCollectFFTData? FFTData { get; set; }
        AlarmThreshold? VelocityThreshold { get; set; }
        AlarmThreshold? GeThreshold { get; set; }
        AlarmThreshold? TemperatureThreshold { get; set; }
        SensorInfo? SensorInfo { get; set; }
    }
}
