/*
 * Describes a signature measurement with time waveform and spectrum lists of sensor value pairs,
 * plus an overall value and speed in RPM.
 */
namespace BrilaNor.Core.Models;

using System.Collections.Generic;
using Sensor.Sensors.QuickCollectShared;

public interface ISignatureMeasurement : IMeasurement, IBraretoMeasurement
{
    List<SensorDataValuePair> TimeWaveForm { get; set; }
    List<SensorDataValuePair> Spectrum { get; set; }
    double Overall { get; set; }
    double SpeedRPM { get; set; }
}
