/*
 * Read-only view of a measurement's results: its configuration, an overall value, and the latest
 * spectrum and time waveform, all exposed through getters only.
 */
using System.Reactive.Subjects;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;

namespace Sensor.Sensors.QuickCollectShared;

public interface ISignatureData
{
    public QuickCollectDataStatus Configuration { get; }
    /// <summary>
    /// All In One. Do not remove
    /// </summary>
    public float OverallValue { get; }
    public QuickCollectFFTSpectrum LatestSpectrum { get; }
    public QCTimeWaveForm LatestTimeWaveForm { get; }
}
