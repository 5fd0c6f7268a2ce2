/*
 * Gathers the packets of one vibration measurement and turns them into results. HandlePacket
 * parses each packet, matches it to a request by path and measurement id, and files it by
 * identifier as a spectrum chunk, a waveform chunk or the overall. Chunk bytes drive progress
 * against a total that the constructor derives from the requests. When every request holds an
 * overall, ToMeasurement converts each request's bytes to scaled X/Y pairs. The first completion,
 * parse failure or SetCompleted call sets finished, and after that packets are dropped.
 */
using Foundation;
using Sensor.Sensors.QuickCollect2.Parsers;
using Sensor.Sensors.QuickCollectShared;

namespace Sensor.Sensors.QuickCollect2;

/// <summary>
/// One all-in-one or signature measurement: collects each request's spectrum and waveform chunks
/// and its overall packet, which the sensor sends last; once every request has its overall the
/// decoded measurements go to onCompleted, in request order.
/// </summary>
internal class Valyrian2VibrationMeasurement : IValyrian2Measurement
{
    /// <summary>
    /// Packet header identifiers this measurement accepts; any other identifier fails the whole
    /// measurement through onError.
    /// </summary>
    private static readonly Dictionary<ushort, CompletedDataType> DataTypes = new()
    {
        { QuickCollect2Sensor.OVERALL_IDENTIFIER, CompletedDataType.Overall },
        { QuickCollect2Sensor.SPECTRUM_IDENTIFIER, CompletedDataType.Spectrum },
        { QuickCollect2Sensor.TWF_IDENTIFIER, CompletedDataType.Twf }
    };

    private readonly IList<Valyrian2MeasurementRequest> requests;
    private readonly Dictionary<Valyrian2MeasurementRequestType, Valyrian2VibrationMeasurementData> data;
    private readonly Action<List<QuickCollect2Measurement>> onCompleted;
    private readonly Action<int> onProgress;
    private readonly Action<Valyrian2Exception> onError;
    private readonly ILogger logger;
    private readonly int expectedBytes;
    private int receivedBytes;
    private int progress;
    private bool finished;

    public Valyrian2VibrationMeasurement(
        IList<Valyrian2MeasurementRequest> requests,
        Action<List<QuickCollect2Measurement>> onCompleted,
        Action<int> onProgress,
        Action<Valyrian2Exception> onError,
        ILogger logger)
    {
        this.requests = requests;
        this.onCompleted = onCompleted;
        this.onProgress = onProgress;
        this.onError = onError;
        this.logger = logger;
        // One data holder per request type. ToDictionary throws when two requests share a Type,
        // and packets are later routed by that type's byte value.
        data = requests.ToDictionary(r => r.Type, _ => new Valyrian2VibrationMeasurementData());
        // Expected chunk bytes, with overalls not counted. Example: 400 lines with both views is
        // (401 + 1024) * 4 = 5700 bytes.
        expectedBytes = requests.Sum(r => (SpectrumLength(r) + TwfLength(r)) * sizeof(float));
    }

    /// <summary>
    /// The sensor sends spectra as peak amplitudes; this converts them to the request's detection.
    /// </summary>
    public static float SpectrumScale(Valyrian2MeasurementRequest.Valyrian2DetectionType detectionType) =>
        detectionType switch
        {
            Valyrian2MeasurementRequest.Valyrian2DetectionType.RMS => 1 / MathF.Sqrt(2),
            Valyrian2MeasurementRequest.Valyrian2DetectionType.Peak => 1,
            _ => 2
        };

    public void SetCompleted()
    {
        // Only stops further packets from being handled; neither onCompleted nor onError is
        // called.
        finished = true;
    }

    public void HandlePacket(byte[] bytes)
    {
        if (finished)
        {
            return;
        }

        List<QuickCollect2Measurement> result;
        try
        {
            var packet = Valyrian2Packet.Parse(bytes);
            if (!DataTypes.TryGetValue(packet.Header.Identifier, out var dataType))
            {
                throw new Exception($"Unhandled identifier: {packet.Header.Identifier}");
            }

            // The packet's path byte selects the request; a path that no request has is a format
            // error.
            var request = requests.FirstOrDefault(r => (byte)r.Type == packet.Path)
                          ?? throw new Exception($"Unexpected measurement packet path: {packet.Path}");
            // A packet carrying another measurement id is dropped with a debug log rather than
            // failing, so it neither counts toward progress nor ends the measurement.
            if (request.MeasurementId != packet.Config.MeasurementId)
            {
                logger.Debug($"Request {request.MeasurementId} ignoring packet with id {packet.Config.MeasurementId}");
                return;
            }

            var measurementData = data[request.Type];
            switch (dataType)
            {
                case CompletedDataType.Spectrum:
                    measurementData.Spectrum.Add(packet);
                    ReportProgress(packet.Data.Length);
                    break;
                case CompletedDataType.Twf:
                    measurementData.Twf.Add(packet);
                    ReportProgress(packet.Data.Length);
                    break;
                default:
                    // An overall is kept, not added: a second overall for the same request
                    // replaces the first, and overalls add no progress.
                    measurementData.Overall = packet;
                    break;
            }

            // Completion waits until every request type has an overall, however many chunks have
            // arrived.
            if (data.Values.Any(d => d.Overall == null))
            {
                return;
            }

            // Results follow the order of requests; a length mismatch in any request throws here
            // and turns the whole measurement into an error.
            result = requests.Select(r => ToMeasurement(r, data[r.Type])).ToList();
        }
        catch (Exception e)
        {
            finished = true;
            onError(new Valyrian2Exception
            {
                Exception = e,
                BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.InvalidDataFormat
            });
            return;
        }

        // onCompleted runs outside the try, so an exception it throws reaches the caller of
        // HandlePacket instead of onError.
        finished = true;
        onCompleted(result);
    }

    private void ReportProgress(int bytes)
    {
        receivedBytes += bytes;
        // Integer percent capped at 100; with nothing expected it is 100 at once. Example: 2850 of
        // 5700 bytes gives 50.
        var percent = expectedBytes == 0 ? 100 : Math.Min(100, receivedBytes * 100 / expectedBytes);
        // Only a changed percent is reported, so many small chunks produce at most one call per
        // percent step.
        if (percent != progress)
        {
            progress = percent;
            onProgress?.Invoke(percent);
        }
    }

    /// <summary>
    /// Lines plus one points, so 400 lines give 401 values; zero when the view has no spectrum.
    /// </summary>
    private static int SpectrumLength(Valyrian2MeasurementRequest request) =>
        request.ViewSignal.HasSpectrum() ? request.NumberOfLines.AsInt() + 1 : 0;

    /// <summary>
    /// 2.56 samples per line, truncated: 400 lines give 1024 values.
    /// </summary>
    private static int TwfLength(Valyrian2MeasurementRequest request) =>
        request.ViewSignal.HasTwf() ? (int)(request.NumberOfLines.AsInt() * 2.56) : 0;

    /// <summary>
    /// Spectrum X is the frequency (FMax / lines apart), waveform X the time in seconds (2.56 * FMax
    /// samples a second). Throws when a payload is not the length the request asks for.
    /// </summary>
    private static QuickCollect2Measurement ToMeasurement(Valyrian2MeasurementRequest request, Valyrian2VibrationMeasurementData measurementData)
    {
        var spectrum = ToFloats(measurementData.SpectrumData);
        var twf = ToFloats(measurementData.TwfData);
        if (spectrum.Length != SpectrumLength(request) || twf.Length != TwfLength(request))
        {
            throw new Exception($"{request.Type}: {spectrum.Length} spectrum and {twf.Length} waveform values, expected {SpectrumLength(request)} and {TwfLength(request)}");
        }

        var overall = Valyrian2Overall.Parse(measurementData.OverallData);
        // Example: FMax 1000 over 400 lines gives 2.5 between spectrum points, and a sample rate
        // of 2560 places waveform sample 1 at 1/2560 s.
        var frequencyStep = (double)request.FMax.AsInt() / request.NumberOfLines.AsInt();
        var sampleRate = request.FMax.AsInt() * 2.56;
        // The scale applies to spectrum values only; waveform values are kept as sent.
        var scale = SpectrumScale(request.DetectionType);

        // The overall follows the detection: RMS as sent, Peak as half the true peak-to-peak, and
        // anything else the full peak-to-peak.
        return new QuickCollect2Measurement
        {
            Type = request.Type,
            FFTValues = spectrum.Select((value, i) => new SensorDataValuePair(i * frequencyStep, value * scale)).ToList(),
            TWFValues = twf.Select((value, i) => new SensorDataValuePair(i / sampleRate, value)).ToList(),
            OverallValue = request.DetectionType switch
            {
                Valyrian2MeasurementRequest.Valyrian2DetectionType.RMS => overall.Rms,
                Valyrian2MeasurementRequest.Valyrian2DetectionType.Peak => overall.TruePeak2Peak / 2,
                _ => overall.TruePeak2Peak
            },
            Temperature = overall.Temperature
        };
    }

    private static float[] ToFloats(byte[] bytes)
    {
        // A payload must be whole 4-byte floats; 10 bytes, for example, throws.
        if (bytes.Length % sizeof(float) != 0)
        {
            throw new Exception($"Payload of {bytes.Length} bytes is not a list of floats");
        }

        var values = new float[bytes.Length / sizeof(float)];
        // Raw copy in the platform's byte order, with no endian conversion.
        Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
        return values;
    }
}
