/*
 * Bundles a live reading's FFT data and sensor info with its velocity, Ge and temperature alarm
 * thresholds.
 */
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Models;

public class LiveReadingResultsPayload : ILiveReadingResultsPayload
{
	public QuickCollectFFTData FFTData { get; set; }
	public AlarmThreshold VelocityThreshold { get; set; }
	public AlarmThreshold GeThreshold { get; set; }
	public AlarmThreshold TemperatureThreshold { get; set; }
	public SensorInfo SensorInfo { get; set; }
}
