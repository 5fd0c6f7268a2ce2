/*
 * Defines the payload shapes a MeasurementRequest can carry: a number with its unit, one or
 * several chosen answers, and signature data. Acceleration, velocity and envelope add nothing to
 * SensorData, so they differ only in which request property holds them.
 */
using System.Collections.Generic;
using Sensor.Sensors.QuickCollectShared;

namespace BrilaNor.Core.Api.Measurements
{
    public class NumericData
    {
        public double Value { get; set; }
        public string Unit { get; set; }
    }

    public class SingleChoiceData
    {
        public string Answer { get; set; }
    }

    public class MultiChoiceData
    {
        public string[] Answers { get; set; }
    }

    /// <summary>
    /// TimeWaveForm and Spectrum may be null when the source lists were empty.
    /// </summary>
    public class SensorData
    {
        public TimeWaveForm TimeWaveForm { get; set; }
        public SpectrumData Spectrum { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Stays 0 when the measurement had no overall value, with Unit left null.
        /// </summary>
        public double OverallValue { get; set; }
    }

    public class AccelerationData : SensorData
    {
    }

    public class VelocityData : SensorData
    {
    }

    public class EnvelopeData : SensorData
    {
    }
 
    public class SpectrumData
    {
        public List<Coordinate> Coordinates { get; set; }
        public string YUnit { get; set; }
        public string XUnit { get; set; }
        public string WindowType { get; set; }
        public double SpeedRPM { get; set; }

    }

    public class TimeWaveForm
    {
        public List<Coordinate> Coordinates { get; set; }
        public string YUnit { get; set; }
        public string XUnit { get; set; }
    }
}
