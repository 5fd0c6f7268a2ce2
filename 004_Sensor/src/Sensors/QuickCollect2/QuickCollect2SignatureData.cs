/*
 * Implements ISignatureData as a set-once bundle of a configuration status, an overall value, and
 * the latest spectrum and time waveform.
 */
using Sensor.Sensors.QuickCollectShared;

namespace Sensor.Sensors.QuickCollect2;

public class QuickCollect2SignatureData : ISignatureData
{
    public QuickCollectDataStatus Configuration { get; init; }
    public float OverallValue { get; init; }
    public QuickCollectFFTSpectrum LatestSpectrum { get; init; }
    public QCTimeWaveForm LatestTimeWaveForm { get; init; }
}
