// Stands in for the Plugin.BluetoothLE package (simulated radio for hosts without Bluetooth): a
// simulated QuickCollect 1 sensor (CMDT-390/391). It advertises manufacturer data 0E 04 and the
// QuickCollect service, answers device information and battery reads, and answers the commands
// of the sensor library's QuickCollectSensor (opcodes and layouts are defined there) with values
// computed from a machine it "measures": a running-speed vibration, a bearing tone in the
// envelope and a temperature, each with a little noise.
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugin.BluetoothLE.Simulation;

public class QuickCollect1Device : SimulatedDevice
{
    public static readonly Guid ServiceUuid = Guid.Parse("3B573694-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid CommandUuid = Guid.Parse("3B573695-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid StatusUuid = Guid.Parse("3B573696-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid OverallUuid = Guid.Parse("3B573697-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid DataUuid = Guid.Parse("3B573698-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid ResponseUuid = Guid.Parse("3B573699-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid OtaControlUuid = Guid.Parse("3B57369A-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid OtaDataUuid = Guid.Parse("3B57369B-2F4C-4CE8-ABCE-49A4B318D36E");
    static readonly Guid DisUuid = Guid.Parse("0000180A-0000-1000-8000-00805F9B34FB");
    static readonly Guid BatteryServiceUuid = Guid.Parse("0000180F-0000-1000-8000-00805F9B34FB");

    const double G = 9.80665;
    const double HanningPowerSum = 1.5;

    readonly SimulatedCharacteristic status;
    readonly SimulatedCharacteristic overall;
    readonly SimulatedCharacteristic data;
    readonly SimulatedCharacteristic response;
    readonly SimulatedCharacteristic otaControl;
    readonly SimulatedCharacteristic serialNumber;
    readonly SimulatedCharacteristic firmwareRevision;
    readonly SimulatedCharacteristic hardwareRevision;
    readonly SimulatedCharacteristic battery;
    readonly Random random = new();
    readonly DateTime bootTime = DateTime.UtcNow;
    // Settings bytes 1 and 3 to 7 of the status layout; bytes 0 and 2 are built from the state.
    readonly byte[] settings = new byte[8];
    readonly List<byte> otaImage = new();
    IDisposable overallStream;
    IDisposable inactivity;
    bool aioCapturing, aioReady, twfCapturing, twfReady;
    int batteryLevel = 87;
    int otaSize;
    uint otaChecksum;

    public QuickCollect1Device(Guid uuid, string serial = "100123", string hardwareRevisionText = "5")
        : base(uuid, $"CMDT-{(hardwareRevisionText is "5" or "6" ? "391" : "390")} {serial}")
    {
        Serial = serial;
        HardwareRevision = hardwareRevisionText;
        Advertisement.ManufacturerData = new byte[] { 0x0E, 0x04, 0x01, 0x00 };
        Advertisement.ServiceUuids = new[] { ServiceUuid };

        var service = AddService(ServiceUuid);
        service.AddCharacteristic(CommandUuid);
        status = service.AddCharacteristic(StatusUuid);
        overall = service.AddCharacteristic(OverallUuid);
        data = service.AddCharacteristic(DataUuid);
        response = service.AddCharacteristic(ResponseUuid);
        otaControl = service.AddCharacteristic(OtaControlUuid);
        service.AddCharacteristic(OtaDataUuid);

        var dis = AddService(DisUuid);
        dis.AddCharacteristic(Guid.Parse("00002A29-0000-1000-8000-00805F9B34FB"), Encoding.ASCII.GetBytes("Simulated"));
        serialNumber = dis.AddCharacteristic(Guid.Parse("00002A25-0000-1000-8000-00805F9B34FB"));
        firmwareRevision = dis.AddCharacteristic(Guid.Parse("00002A26-0000-1000-8000-00805F9B34FB"));
        hardwareRevision = dis.AddCharacteristic(Guid.Parse("00002A27-0000-1000-8000-00805F9B34FB"));
        battery = AddService(BatteryServiceUuid).AddCharacteristic(Guid.Parse("00002A19-0000-1000-8000-00805F9B34FB"));
    }

    public string Serial { get; set; }

    /// <summary>ASCII digits: "5" is a CMDT-391, "6" a CMDT-391 EX, others a CMDT-390.</summary>
    public string HardwareRevision { get; set; }

    public int Bgm113Revision { get; set; } = 7;

    public int Mk24Revision { get; set; } = 41;

    /// <summary>External sensor (ICP) status, 3 bits: 0 = none connected, sensor disabled; 1 = connected and fine.</summary>
    public byte IcpStatus { get; set; }

    /// <summary>Running speed of the machine, Hz.</summary>
    public double RunningSpeed { get; set; } = 24.75;

    /// <summary>Velocity at running speed, mm/s RMS (the second harmonic adds 35 % of it).</summary>
    public double Velocity { get; set; } = 2.8;

    /// <summary>Bearing defect frequency seen in the envelope, Hz.</summary>
    public double BearingFrequency { get; set; } = 107.5;

    /// <summary>Envelope peak at the bearing frequency, gE (harmonics at 60 % and 30 %).</summary>
    public double Envelope { get; set; } = 0.45;

    /// <summary>Surface temperature, °C.</summary>
    public double Temperature { get; set; } = 38.2;

    public bool Overload { get; set; }

    public bool LedOn { get; private set; } = true;

    public bool InactivityTimerEnabled { get; private set; } = true;

    public TimeSpan InactivityTimeout { get; set; } = TimeSpan.FromMinutes(5);

    public TimeSpan AllInOneCaptureTime { get; set; } = TimeSpan.FromMilliseconds(500);

    public TimeSpan OverallInterval { get; set; } = TimeSpan.FromMilliseconds(200);

    /// <summary>Pause between the image's end and the validation result of an OTA update.</summary>
    public TimeSpan OtaValidationTime { get; set; } = TimeSpan.FromMilliseconds(300);

    int SampleRate => (settings[1] & 0x07) == 1 ? 5120 : 2560;

    static int SampleCount => 4096;

    protected override byte[] OnRead(SimulatedCharacteristic characteristic)
    {
        if (characteristic == status)
            return StatusBytes();
        if (characteristic == serialNumber)
            return Encoding.ASCII.GetBytes(Serial);
        if (characteristic == firmwareRevision)
            return Encoding.ASCII.GetBytes(Bgm113Revision.ToString());
        if (characteristic == hardwareRevision)
            return Encoding.ASCII.GetBytes(HardwareRevision);
        if (characteristic == battery)
            return new[] { (byte)batteryLevel };
        return base.OnRead(characteristic);
    }

    protected override void OnConnected()
    {
        aioCapturing = aioReady = twfCapturing = twfReady = false;
        RestartInactivityTimer();
    }

    protected override void OnDisconnected()
    {
        overallStream?.Dispose();
        inactivity?.Dispose();
    }

    protected override void OnWrite(SimulatedCharacteristic characteristic, byte[] value)
    {
        RestartInactivityTimer();
        if (characteristic == status)
        {
            // The sensor keeps its own flags (byte 0) and run mode / ICP status (byte 2).
            foreach (var i in new[] { 1, 3, 4, 5, 6, 7 }.Where(i => i < value.Length))
                settings[i] = value[i];
        }
        else if (characteristic == otaControl)
        {
            OnOtaControl(value);
        }
        else if (characteristic.Uuid == OtaDataUuid)
        {
            otaImage.AddRange(value);
        }
        else if (characteristic.Uuid == CommandUuid && value.Length > 0)
        {
            OnCommand(value);
        }
    }

    void OnCommand(byte[] command)
    {
        switch (command[0])
        {
            case 0x01:
                overallStream?.Dispose();
                overallStream = Observable.Interval(OverallInterval, Scheduler).Subscribe(_ => overall.Notify(OverallPacket()));
                break;
            case 0x02:
                overallStream?.Dispose();
                break;
            case 0x10:
                aioCapturing = true;
                aioReady = false;
                NotifyStatus();
                Scheduler.Schedule(AllInOneCaptureTime, () =>
                {
                    aioCapturing = false;
                    aioReady = true;
                    NotifyStatus();
                });
                break;
            case 0x11 when aioReady:
                foreach (var chunk in AllInOneChunks())
                    data.Notify(chunk);
                aioReady = false;
                break;
            case 0x12:
                twfCapturing = true;
                twfReady = false;
                NotifyStatus();
                Scheduler.Schedule(TimeSpan.FromSeconds((double)SampleCount / SampleRate), () =>
                {
                    twfCapturing = false;
                    twfReady = true;
                    NotifyStatus();
                });
                break;
            case 0x13 when twfReady:
                foreach (var chunk in Chunks(SignatureBytes()))
                    data.Notify(chunk);
                twfReady = false;
                break;
            case 0x20:
                LedOn = false;
                break;
            case 0x30:
                foreach (var page in DiagnosticPages())
                    response.Notify(page);
                break;
            case 0x40:
                // Restarts: the connection ends shortly after.
                Scheduler.Schedule(TimeSpan.FromMilliseconds(100), DropConnection);
                break;
            case 0x50 when command.Length > 1:
                InactivityTimerEnabled = command[1] != 0;
                if (InactivityTimerEnabled)
                    InactivityTimeout = TimeSpan.FromMinutes(command[1]);
                RestartInactivityTimer();
                break;
        }
    }

    void RestartInactivityTimer()
    {
        inactivity?.Dispose();
        if (InactivityTimerEnabled)
            inactivity = Scheduler.Schedule(InactivityTimeout, DropConnection);
    }

    void NotifyStatus() => status.Notify(StatusBytes());

    byte[] StatusBytes()
    {
        var bytes = (byte[])settings.Clone();
        bytes[0] = (byte)((twfCapturing ? 0x01 : 0) | (twfReady ? 0x02 : 0) | (aioCapturing ? 0x04 : 0) | (aioReady ? 0x08 : 0));
        bytes[2] = (byte)((aioCapturing || twfCapturing ? 0x01 : 0) | ((IcpStatus & 0x07) << 3));
        return bytes;
    }

    double Noise(double relative) => 1 + relative * (random.NextDouble() * 2 - 1);

    double VelocityOverall => Velocity * Math.Sqrt(1 + 0.35 * 0.35);

    double EnvelopeOverall => Envelope * Math.Sqrt(1 + 0.6 * 0.6 + 0.3 * 0.3);

    byte[] OverallPacket()
    {
        var packet = new byte[13];
        Put(packet, 0, (float)(VelocityOverall * Noise(0.02)));
        Put(packet, 4, (float)(EnvelopeOverall * Noise(0.03)));
        Put(packet, 8, (float)(Temperature + 0.1 * (random.NextDouble() * 2 - 1)));
        packet[12] = (byte)(Overload ? 0x02 : 0);
        return packet;
    }

    /// <summary>
    /// Overall values, then the velocity spectrum (80 chunks, 2.5 Hz lines to 2000 Hz, RMS) and the
    /// envelope spectrum (40 chunks, to 1000 Hz, peak), as QuickCollect3In1DataParser reads them.
    /// </summary>
    IEnumerable<byte[]> AllInOneChunks()
    {
        var velocity = Spectrum(800, 2.5, new[] { (RunningSpeed, Velocity), (2 * RunningSpeed, 0.35 * Velocity) });
        var envelope = Spectrum(400, 2.5, new[] { (BearingFrequency, Envelope), (2 * BearingFrequency, 0.6 * Envelope), (3 * BearingFrequency, 0.3 * Envelope) });

        var first = new byte[20];
        Put(first, 0, (float)OverallOf(velocity));
        Put(first, 4, (float)OverallOf(envelope));
        Put(first, 8, (float)(Temperature + 0.1 * (random.NextDouble() * 2 - 1)));
        first[12] = (byte)(Overload ? 0x02 : 0);
        yield return first;

        foreach (var (kind, resolution, lines) in new[] { ((byte)0, (byte)4, velocity), ((byte)1, (byte)2, envelope) })
        {
            var scale = (float)(lines.Max() / 30000);
            var header = new byte[20];
            header[0] = kind;
            header[1] = resolution;
            Put(header, 8, scale);
            yield return header;
            for (var chunk = 0; chunk < (lines.Length - 1) / 10; chunk++)
            {
                var bytes = new byte[20];
                for (var i = 0; i < 10; i++)
                    BitConverter.GetBytes((ushort)Math.Round(lines[1 + chunk * 10 + i] / scale)).CopyTo(bytes, 2 * i);
                yield return bytes;
            }
        }
    }

    /// <summary>
    /// The signature for the current settings: 4096 acceleration samples (g) and the spectrum of
    /// the chosen Y unit (g, in/s or gE) with 1600 lines, in the layout QuickCollectSignatureDataParser reads.
    /// </summary>
    byte[] SignatureBytes()
    {
        var rate = SampleRate;
        var lineCount = (int)(SampleCount / 2.56);
        var step = (double)rate / SampleCount;
        var yUnit = (settings[3] >> 4) & 0x0F;
        var peakDetection = (settings[6] & 0x07) != 0;
        var perMinute = (settings[5] & 0x03) == 1;

        // Velocity mm/s RMS at frequency f -> acceleration peak in g.
        double Acceleration(double velocityRms, double f) => velocityRms * Math.Sqrt(2) / 1000 * 2 * Math.PI * f / G;
        var a1 = Acceleration(Velocity, RunningSpeed);
        var a2 = Acceleration(0.35 * Velocity, 2 * RunningSpeed);

        var peaks = yUnit switch
        {
            1 => new[] { (RunningSpeed, Velocity * Math.Sqrt(2) / 25.4), (2 * RunningSpeed, 0.35 * Velocity * Math.Sqrt(2) / 25.4) },
            2 => new[] { (BearingFrequency, Envelope), (2 * BearingFrequency, 0.6 * Envelope), (3 * BearingFrequency, 0.3 * Envelope) },
            _ => new[] { (RunningSpeed, a1), (2 * RunningSpeed, a2) }
        };
        var detection = peakDetection || yUnit == 2 ? 1 : 1 / Math.Sqrt(2);
        var spectrum = Spectrum(lineCount, step, peaks.Select(p => (p.Item1, p.Item2 * detection)).ToArray());

        var bytes = new byte[20 + 4 * (SampleCount + spectrum.Length)];
        BitConverter.GetBytes((ushort)SampleCount).CopyTo(bytes, 0);
        BitConverter.GetBytes((ushort)spectrum.Length).CopyTo(bytes, 2);
        Put(bytes, 4, rate);
        Put(bytes, 8, (float)(perMinute ? step * 60 : step));
        Put(bytes, 12, (float)OverallOf(spectrum));
        var phase = random.NextDouble() * 2 * Math.PI;
        for (var i = 0; i < SampleCount; i++)
        {
            var t = (double)i / rate;
            var sample = a1 * Math.Sin(2 * Math.PI * RunningSpeed * t + phase)
                         + a2 * Math.Sin(4 * Math.PI * RunningSpeed * t + 2 * phase)
                         + 0.03 * a1 * (random.NextDouble() * 2 - 1);
            Put(bytes, 20 + 4 * i, (float)sample);
        }
        for (var i = 0; i < spectrum.Length; i++)
            Put(bytes, 20 + 4 * (SampleCount + i), (float)spectrum[i]);
        return bytes;
    }

    /// <summary>
    /// Lines 0 (DC, 0) to lineCount of a Hanning-windowed spectrum holding the given peaks, over a
    /// small noise floor.
    /// </summary>
    double[] Spectrum(int lineCount, double step, (double Frequency, double Amplitude)[] peaks)
    {
        var lines = new double[lineCount + 1];
        var floor = peaks.Max(p => p.Amplitude) * 0.004;
        for (var k = 1; k <= lineCount; k++)
        {
            var value = floor * random.NextDouble();
            foreach (var (frequency, amplitude) in peaks)
                value += amplitude * Noise(0.02) * Hanning(k - frequency / step);
            lines[k] = value;
        }
        return lines;
    }

    /// <summary>Amplitude response of a Hanning window, d lines away from a tone.</summary>
    static double Hanning(double d)
    {
        if (Math.Abs(d) >= 2)
            return 0;
        if (Math.Abs(Math.Abs(d) - 1) < 1e-9)
            return 0.5;
        var sinc = Math.Abs(d) < 1e-9 ? 1 : Math.Sin(Math.PI * d) / (Math.PI * d);
        return Math.Abs(sinc / (1 - d * d));
    }

    static double OverallOf(double[] lines) => Math.Sqrt(lines.Skip(1).Sum(y => y * y) / HanningPowerSum);

    IEnumerable<byte[]> DiagnosticPages()
    {
        var pages = Enumerable.Range(0, 4).Select(page => new byte[20]).ToArray();
        for (var page = 0; page < 4; page++)
        {
            pages[page][0] = 0x4F;
            pages[page][1] = (byte)page;
        }
        BitConverter.GetBytes(Bgm113Revision).CopyTo(pages[0], 4);
        BitConverter.GetBytes(Mk24Revision).CopyTo(pages[0], 8);
        BitConverter.GetBytes(int.TryParse(Serial, out var serial) ? serial : 0).CopyTo(pages[0], 12);
        BitConverter.GetBytes((int)(DateTime.UtcNow - bootTime).TotalSeconds).CopyTo(pages[0], 16);
        pages[1][2] = (byte)batteryLevel;
        Put(pages[1], 4, (float)(3.3 + 0.9 * batteryLevel / 100));
        Put(pages[1], 8, 1.0f);
        Put(pages[1], 12, 1.0f);
        Put(pages[1], 16, 1.0f);
        Put(pages[2], 4, (float)(Temperature - 4.5));
        Put(pages[2], 8, (float)Temperature);
        Put(pages[2], 12, 22.0f);
        Put(pages[3], 4, 0.01f);
        Put(pages[3], 8, -0.02f);
        Put(pages[3], 12, 1.0f);
        BitConverter.GetBytes(20240115).CopyTo(pages[3], 16);
        return pages;
    }

    /// <summary>
    /// OTA: A0 size(u32) checksum(u32, sum of the bytes) starts an image, the data characteristic
    /// takes its bytes, A1 ends it. A0 00 acknowledges the start. Results come on the control characteristic as A2 status (the OTA status
    /// numbers of the sensor library: 10 validation started, 0 finished, 3 length mismatch,
    /// 6 checksum mismatch, 7 failed); after "finished" the sensor restarts, reporting the revision
    /// that the image's header names ("MK24 r42" or "BGM r7", as the backend stand-in's images do).
    /// </summary>
    void OnOtaControl(byte[] value)
    {
        switch (value[0])
        {
            case 0xA0 when value.Length >= 9:
                otaImage.Clear();
                otaSize = BitConverter.ToInt32(value, 1);
                otaChecksum = BitConverter.ToUInt32(value, 5);
                otaControl.Notify(otaSize > 0 ? new byte[] { 0xA0, 0 } : new byte[] { 0xA2, 7 });
                break;
            case 0xA1:
                if (otaImage.Count != otaSize)
                {
                    otaControl.Notify(new byte[] { 0xA2, 3 });
                    break;
                }
                if (otaImage.Aggregate(0u, (sum, b) => sum + b) != otaChecksum)
                {
                    otaControl.Notify(new byte[] { 0xA2, 6 });
                    break;
                }
                otaControl.Notify(new byte[] { 0xA2, 10 });
                Scheduler.Schedule(OtaValidationTime, () =>
                {
                    otaControl.Notify(new byte[] { 0xA2, 0 });
                    var header = Regex.Match(Encoding.ASCII.GetString(otaImage.ToArray()), @"(MK24|BGM) r(\d+)");
                    if (header.Success)
                        _ = header.Groups[1].Value == "MK24" ? Mk24Revision = int.Parse(header.Groups[2].Value) : Bgm113Revision = int.Parse(header.Groups[2].Value);
                    Scheduler.Schedule(TimeSpan.FromMilliseconds(200), DropConnection);
                });
                break;
        }
    }

    static IEnumerable<byte[]> Chunks(byte[] bytes)
    {
        for (var offset = 0; offset < bytes.Length; offset += 20)
            yield return bytes[offset..Math.Min(offset + 20, bytes.Length)];
    }

    static void Put(byte[] bytes, int offset, float value) => BitConverter.GetBytes(value).CopyTo(bytes, offset);
}
