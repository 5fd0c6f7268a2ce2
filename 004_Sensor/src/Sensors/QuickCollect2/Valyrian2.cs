/*
 * Describes vibration measurement requests and turns them into one sensor measure command. Each
 * request serializes itself to a 9-byte block. ToSensorMeasureCommand places four such blocks in
 * fixed slots after a 7-byte header, and uses a disabled placeholder for any slot no request
 * fills. Requests also estimate how long measuring and transferring their data take. The extension
 * classes supply the two-byte FMax and line-count encodings that the block layout depends on,
 * integer casts, and checks for which signals a view includes; Valyrian2Exception pairs an
 * exception with a BluetoothDeviceErrorCode.
 */
using System.Reactive.Linq;
using Plugin.BluetoothLE;
using Sensor.Sensors.QuickCollect2.Parsers;

namespace Sensor.Sensors.QuickCollect2;

public class Valyrian2Exception
{
    public Exception Exception { get; init; }
    public BluetoothDeviceErrorCode BluetoothDeviceErrorCode { get; init; }
}

public class Valyrian2MeasurementRequest
{
    public enum Valyrian2ViewSignal : byte
    {
        Twf             = 0,
        Spectrum        = 1,
        SpectrumAndTwf  = 2,
        Overall         = 3
    }
    
    public enum Valyrian2NumberOfLines
    {
        _100   = 100,
        _200   = 200,
        _400   = 400,
        _800   = 800,
        _1600  = 1600,
        _3200  = 3200,
        _6400  = 6400,
        _12800 = 12800
    }

    public enum Valyrian2FMax
    {
        _50    = 50,
        _100   = 100,
        _500   = 500,
        _1000  = 1000,
        _2000  = 2000,
        _5000  = 5000,
        _10000 = 10000
    }

    public enum Valyrian2Window
    {
        None    = 0,
        Hanning = 1
    }

    public enum Valyrian2HighPassFilter
    {
        _0  =   0,
        _2  =   2,
        _10 =  10,
        _70 =  70
    }
    
    public enum Valyrian2DetectionType
    {
        RMS,
        Peak,
        TruePeakToPeak
    }

    /// <summary>
    /// Type is never written into the request bytes; ToSensorMeasureCommand uses it only to choose
    /// which slot the block goes in.
    /// </summary>
    private Valyrian2MeasurementRequestType _type;
    private bool _enabled;
    private Valyrian2ViewSignal _viewSignal;
    private Valyrian2FMax _fMax;
    private Valyrian2NumberOfLines _numberOfLines;
    /// <summary>
    /// Nullable; ToBytes writes null as byte 0 through GetValueOrDefault.
    /// </summary>
    private Valyrian2HighPassFilter? _highPassFilter;
    private Valyrian2Window _window;
    /// <summary>
    /// Stored and exposed, but not part of the 9 bytes ToBytes produces.
    /// </summary>
    private Valyrian2DetectionType _detectionType;
    
    /// <summary>
    /// Sent as the last byte of this request's block.
    /// </summary>
    public byte MeasurementId { get; }
    
    public Valyrian2MeasurementRequestType Type => _type;
    public Valyrian2NumberOfLines NumberOfLines => _numberOfLines;
    public Valyrian2FMax FMax => _fMax;
    public Valyrian2ViewSignal ViewSignal => _viewSignal;
    public Valyrian2DetectionType DetectionType => _detectionType;

    public Valyrian2MeasurementRequest(byte measurementId, Valyrian2MeasurementRequestType type, bool enabled, Valyrian2ViewSignal viewSignal, Valyrian2FMax fMax, Valyrian2NumberOfLines numberOfLines, Valyrian2HighPassFilter? highPassFilter, Valyrian2Window window, Valyrian2DetectionType detectionType)
    {
        _type = type;
        _enabled = enabled;
        _viewSignal = viewSignal;
        _fMax = fMax;
        _numberOfLines = numberOfLines;
        _highPassFilter = highPassFilter;
        _window = window;
        _detectionType = detectionType;

        MeasurementId = measurementId;
    }

    /// <summary>
    /// Divides the line count by FMax, e.g. 400 lines at FMax 100 gives 4.0; a disabled request
    /// reports 0.
    /// </summary>
    public double DurationMeasurement()
    {
        if (_enabled == false)
            return 0;
        
        return ((double)_numberOfLines / (double)_fMax);
    }

    public double DurationDataTransfer()
    {
        if (_enabled == false)
            return 0;
        
        // An overall-only view costs a fixed 0.06, whatever the line count.
        if (_viewSignal == Valyrian2ViewSignal.Overall)
        {
            return 0.06;
        }

        // Spectrum values are lines plus one and waveform samples are lines times 2.56, so 400
        // lines give 401 and 1024.0.
        var numberOfAverages = (int)_numberOfLines + 1;
        var numberOfSamples = (int)_numberOfLines * 2.56;
        var spectrumTransferTime = _viewSignal.HasSpectrum()
            ? numberOfAverages * 4              // 4 bytes for a float value
            : 0;

        var twfTransferTime = _viewSignal.HasTwf()
            ? numberOfSamples * 4.0              // 4 bytes for a float value
            : 0;

        // Total bytes are counted in 240-byte units at 0.06 each; for 400 lines with
        // SpectrumAndTwf, 1604 + 4096 = 5700 bytes, 5700 / 240 = 23.75, and 23.75 × 0.06 = 1.425.
        // With Spectrum alone the result is 1604 / 240 × 0.06 ≈ 0.401.
        var transferTime = (spectrumTransferTime + twfTransferTime) / 240.0 * 0.06;
        return transferTime;
    }
    
    /// <summary>
    /// Lays out 9 bytes: the enabled flag, the view signal, FMax (2 bytes), lines (2 bytes), the
    /// high-pass filter, the window and MeasurementId. The 9-byte slot size in
    /// ToSensorMeasureCommand depends on this count.
    /// </summary>
    private byte[] ToBytes()
    {
        var bytes = new List<byte>
        {
            (byte)(_enabled ? 1 : 0),
            (byte)_viewSignal
        };
        
        bytes.AddRange(_fMax.ToBytes());
        bytes.AddRange(_numberOfLines.ToBytes());

        bytes.Add((byte)_highPassFilter.GetValueOrDefault());
        bytes.Add((byte)_window);
        bytes.Add(MeasurementId);
        
        return bytes.ToArray();
    }

    /// <summary>
    /// Placeholder for slots that no request fills; its first byte is 0 because enabled is false.
    /// </summary>
    private static Valyrian2MeasurementRequest Unmeasured() 
        => new(0, Valyrian2MeasurementRequestType.Velocity, false, Valyrian2ViewSignal.Overall, Valyrian2FMax._50, Valyrian2NumberOfLines._400, Valyrian2HighPassFilter._2, Valyrian2Window.Hanning, Valyrian2DetectionType.RMS);
    
    public static byte[] ToSensorMeasureCommand(IList<Valyrian2MeasurementRequest> requests, bool continuous)
    {
        var unmeasured = Unmeasured().ToBytes();
        // FirstOrDefault takes only the first request of each type, so later duplicates are
        // ignored, and a type with no request gets the placeholder block.
        var accelerationMeasureBytes = requests.FirstOrDefault(r => r.Type == Valyrian2MeasurementRequestType.Acceleration)?.ToBytes() ?? unmeasured;
        var velocityMeasureBytes     = requests.FirstOrDefault(r => r.Type == Valyrian2MeasurementRequestType.Velocity)?.ToBytes() ?? unmeasured;
        var envelope2BitsMeasureBytes = requests.FirstOrDefault(r => r.Type == Valyrian2MeasurementRequestType.Envelope2)?.ToBytes() ?? unmeasured;
        var envelope3BitsMeasureBytes = requests.FirstOrDefault(r => r.Type == Valyrian2MeasurementRequestType.Envelope3)?.ToBytes() ?? unmeasured;
        
        // Seven header bytes, of which only the last varies, set by continuous; with four 9-byte
        // slots every command is 43 bytes long.
        var bytes = new List<byte>
        {
            0x01,
            0x00,
            0x01,
            0x00,
            0x01,
            0x00,
            (byte)(continuous ? 0x01 : 0x00) // Continuous  => Measure in a loop
        };
        
        bytes.AddRange(accelerationMeasureBytes);  // [0]  = 9  bytes
        bytes.AddRange(velocityMeasureBytes);      // [1]  = 9  bytes
        bytes.AddRange(envelope2BitsMeasureBytes); // [2]  = 9  bytes
        bytes.AddRange(envelope3BitsMeasureBytes); // [3]  = 9  bytes
        
        return bytes.ToArray();
    }
}

public static class Valyrian2Extensions
{
    /// <summary>
    /// Returns two bytes for each listed FMax; any other value throws ArgumentOutOfRangeException,
    /// which passes up through ToBytes and ToSensorMeasureCommand.
    /// </summary>
    public static byte[] ToBytes(this Valyrian2MeasurementRequest.Valyrian2FMax fMax)
        => fMax switch
        {
            Valyrian2MeasurementRequest.Valyrian2FMax._50 => [0x32, 0x00],
            Valyrian2MeasurementRequest.Valyrian2FMax._100 => [0x64, 0x00],
            Valyrian2MeasurementRequest.Valyrian2FMax._500 => [0xF4, 0x01],
            Valyrian2MeasurementRequest.Valyrian2FMax._1000 => [0xE8, 0x03],
            Valyrian2MeasurementRequest.Valyrian2FMax._2000 => [0xD0, 0x07],
            Valyrian2MeasurementRequest.Valyrian2FMax._5000 => [0x88, 0x13],
            Valyrian2MeasurementRequest.Valyrian2FMax._10000 => [0x10, 0x27],
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Same two-byte scheme for line counts; an unlisted value throws as well.
    /// </summary>
    public static byte[] ToBytes(this Valyrian2MeasurementRequest.Valyrian2NumberOfLines numberOfLines)
        => numberOfLines switch
        {
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._100 => [0x64, 0x00],
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._200 => [0xC8, 0x00],
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._400 => [0x90, 0x01],
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._800 => [0x20, 0x03],
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._1600 => [0x40, 0x06],
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._3200 => [0x80, 0x0C],
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._6400 => [0x00, 0x19],
            Valyrian2MeasurementRequest.Valyrian2NumberOfLines._12800 => [0x00, 0x32],
            _ => throw new ArgumentOutOfRangeException()
        };
}

public static class Valyrian2NumberOfLinesExtension
{
    /// <summary>
    /// Plain cast to the underlying value, e.g. _1600 gives 1600.
    /// </summary>
    public static int AsInt(this Valyrian2MeasurementRequest.Valyrian2NumberOfLines numberOfLines)
        => (int)numberOfLines;
}

public static class Valyrian2FMaxExtension
{
    public static int AsInt(this Valyrian2MeasurementRequest.Valyrian2FMax fMax)
        => (int)fMax;
}

public static class Valyrian2ViewSignalExtensions
{
    /// <summary>
    /// Overall counts as neither TWF nor spectrum, which is why DurationDataTransfer returns early
    /// for it before these checks.
    /// </summary>
    public static bool HasTwf(this Valyrian2MeasurementRequest.Valyrian2ViewSignal viewSignal) =>
        viewSignal is Valyrian2MeasurementRequest.Valyrian2ViewSignal.Twf or Valyrian2MeasurementRequest.Valyrian2ViewSignal.SpectrumAndTwf;

    public static bool HasSpectrum(this Valyrian2MeasurementRequest.Valyrian2ViewSignal viewSignal) =>
        viewSignal is Valyrian2MeasurementRequest.Valyrian2ViewSignal.Spectrum or Valyrian2MeasurementRequest.Valyrian2ViewSignal.SpectrumAndTwf;
}
