using System;
using System.Collections.Generic;

namespace Sensor.Sensors.QuickCollect.Parsers;

using Sensor.Sensors.QuickCollect2;
using Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Stateful parser for one signature transfer, in chunks of up to 20 bytes: a 20-byte header
/// (u16 sample count @0, u16 spectrum value count @2, f32 sample rate in Hz @4, f32 spectrum line
/// step @8, f32 overall value @12, 4 bytes reserved), then the time waveform samples (acceleration,
/// g) and the spectrum values (index 0 = DC), all little-endian floats.
/// </summary>
internal class QuickCollectSignatureDataParser
{
    private const int HeaderLength = 20;

    private readonly List<byte> received = [];
    private readonly Action<ISignatureData> onCompletedAction;
    private readonly Action<int> onProgressAction;
    private int totalLength;
    private int lastProgress = -1;

    public QuickCollectSignatureDataParser(Action<ISignatureData> onCompletedAction, Action<int> onProgressAction)
    {
        this.onCompletedAction = onCompletedAction;
        this.onProgressAction = onProgressAction;
    }

    /// <summary>
    /// The settings the capture ran with; handed on as the result's Configuration.
    /// </summary>
    public QuickCollectDataStatus Configuration { get; set; }

    public bool Finished { get; private set; }

    public void ParseSignatureDataFromBytes(byte[] chunk)
    {
        if (Finished)
        {
            return;
        }

        received.AddRange(chunk);
        if (received.Count < HeaderLength)
        {
            return;
        }

        if (totalLength == 0)
        {
            var header = received.GetRange(0, HeaderLength).ToArray();
            totalLength = HeaderLength + 4 * (BitConverter.ToUInt16(header, 0) + BitConverter.ToUInt16(header, 2));
        }

        var progress = Math.Min(100, received.Count * 100 / totalLength);
        if (progress != lastProgress)
        {
            lastProgress = progress;
            onProgressAction?.Invoke(progress);
        }

        if (received.Count < totalLength)
        {
            return;
        }

        Finished = true;
        onCompletedAction?.Invoke(Build(received.ToArray()));
    }

    private QuickCollect2SignatureData Build(byte[] data)
    {
        var samples = BitConverter.ToUInt16(data, 0);
        var values = BitConverter.ToUInt16(data, 2);
        var sampleRate = BitConverter.ToSingle(data, 4);
        var step = BitConverter.ToSingle(data, 8);

        var twf = new List<SensorDataValuePair>(samples);
        for (var i = 0; i < samples; i++)
        {
            twf.Add(new SensorDataValuePair(i / (double)sampleRate, BitConverter.ToSingle(data, HeaderLength + 4 * i)));
        }

        var spectrum = new List<SensorDataValuePair>(values);
        var max = new MaxValuePair();
        for (var i = 0; i < values; i++)
        {
            var point = new SensorDataValuePair(i * (double)step, BitConverter.ToSingle(data, HeaderLength + 4 * (samples + i)));
            spectrum.Add(point);
            if (point.YAxisValue > max.Value)
            {
                max = new MaxValuePair(point.XAxisValue, point.YAxisValue);
            }
        }

        var detection = Configuration?.DetectionType == QuickCollectConstants.DetectionType.DETECTION_RMS ? "RMS" : "PK";
        return new QuickCollect2SignatureData
        {
            Configuration = Configuration,
            OverallValue = BitConverter.ToSingle(data, 12),
            LatestSpectrum = new QuickCollectFFTSpectrum(spectrum, step, max, detection, 1f),
            LatestTimeWaveForm = new QCTimeWaveForm { TWF = twf }
        };
    }
}
