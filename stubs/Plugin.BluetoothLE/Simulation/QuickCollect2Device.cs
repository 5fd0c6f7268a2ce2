// A simulated device for hosts without Bluetooth: a QuickCollect 2 (CMDT-392) vibration sensor. It
// advertises its identity in the manufacturer data, answers the 43-byte measure command on its
// Command characteristic with spectrum, waveform and overall packets on Data Transfer (a sine of
// the set frequency and amplitude with a little noise, in 240-byte chunks) and keeps its battery
// percent and external sensor ICP status on Diagnostics. Formats as the sensor class defines them.
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Text;

namespace Plugin.BluetoothLE.Simulation;

public class QuickCollect2Device : SimulatedDevice
{
    public static readonly Guid ServiceUuid = new("00000150-0000-3030-2E32-43515F464B53");
    public static readonly Guid DiagnosticsUuid = new("01C00150-0000-3030-2E32-43515F464B53");
    public static readonly Guid CommandUuid = new("02C00150-0000-3030-2E32-43515F464B53");
    public static readonly Guid DataTransferUuid = new("03C00150-0000-3030-2E32-43515F464B53");

    const ushort OverallIdentifier = 0x5001;
    const ushort SpectrumIdentifier = 0x5002;
    const ushort TwfIdentifier = 0x5003;
    const byte MeasureCommand = 0x01;
    const byte StopCommand = 0x02;
    const byte LedOffCommand = 0x03;
    const byte ResetCommand = 0x04;
    const byte DisableInactivityTimerCommand = 0x05;
    const int MeasureCommandLength = 43;
    const int ChunkSize = 240;

    readonly SimulatedCharacteristic diagnostics;
    readonly SimulatedCharacteristic dataTransfer;
    readonly SerialDisposable run = new();
    readonly Random random = new();
    int batteryLevel = 87;

    /// <param name="model">0 CMDT-392, 1 CMDT-392-EX, 2 CMDT-392W3.</param>
    /// <param name="coreFirmware">"major.minor.patch".</param>
    /// <param name="firmware">Radio firmware, "major.minor.patch".</param>
    public QuickCollect2Device(Guid uuid, string name, string serial, byte model = 0, string coreFirmware = "1.4.2",
        string firmware = "2.0.1")
        : base(uuid, name)
    {
        var data = new byte[19];
        data[0] = 0x63;
        data[1] = 0x0D;
        data[2] = 0x51;
        data[3] = model;
        Encoding.ASCII.GetBytes(serial.PadRight(8, '\0')[..8]).CopyTo(data, 4);
        VersionBytes(coreFirmware).CopyTo(data, 12);
        VersionBytes(firmware).CopyTo(data, 15);
        data[18] = (byte)batteryLevel;
        Advertisement.ManufacturerData = data;
        Advertisement.ServiceUuids = new[] { ServiceUuid };

        var service = AddService(ServiceUuid);
        diagnostics = service.AddCharacteristic(DiagnosticsUuid, DiagnosticsValue());
        service.AddCharacteristic(CommandUuid);
        dataTransfer = service.AddCharacteristic(DataTransferUuid);
    }

    /// <summary>
    /// Frequency of the simulated vibration, Hz.
    /// </summary>
    public double Frequency { get; set; } = 24.75;

    /// <summary>
    /// Velocity amplitude, mm/s peak: the velocity spectrum's peak (acceleration follows from it).
    /// </summary>
    public double VelocityAmplitude { get; set; } = 4.2;

    /// <summary>
    /// Envelope amplitude, gE peak.
    /// </summary>
    public double EnvelopeAmplitude { get; set; } = 1.1;

    /// <summary>
    /// °C.
    /// </summary>
    public double Temperature { get; set; } = 36.5;

    /// <summary>
    /// Noise relative to the amplitude.
    /// </summary>
    public double Noise { get; set; } = 0.02;

    public bool LedOn { get; private set; } = true;

    public bool InactivityTimerDisabled { get; private set; }

    /// <summary>
    /// The last measure command received.
    /// </summary>
    public byte[] LastMeasureCommand { get; private set; }

    static byte[] VersionBytes(string version) => version.Split('.').Select(byte.Parse).ToArray();

    byte[] DiagnosticsValue() => new[] { (byte)batteryLevel, (byte)0 }; // ICP status: no fault

    protected override void OnWrite(SimulatedCharacteristic characteristic, byte[] data)
    {
        if (characteristic.Uuid != CommandUuid || data.Length == 0)
            return;
        switch (data[0])
        {
            case MeasureCommand when data.Length == MeasureCommandLength:
                LastMeasureCommand = data;
                Measure(data);
                break;
            case StopCommand:
                run.Disposable = Disposable.Empty;
                break;
            case LedOffCommand:
                LedOn = false;
                break;
            case ResetCommand:
                run.Disposable = Disposable.Empty;
                LedOn = true;
                DropConnection();
                break;
            case DisableInactivityTimerCommand:
                InactivityTimerDisabled = true;
                break;
        }
    }

    protected override void OnDisconnected() => run.Disposable = Disposable.Empty;

    /// <summary>
    /// Measures the enabled slots for lines / FMax seconds, then sends each slot's spectrum, waveform
    /// and overall; a continuous command repeats until stopped.
    /// </summary>
    void Measure(byte[] command)
    {
        var continuous = command[6] == 1;
        var slots = Enumerable.Range(0, 4)
            .Select(i => new Slot(command.AsSpan(7 + 9 * i, 9).ToArray(), (byte)i))
            .Where(s => s.Enabled)
            .ToList();
        if (slots.Count == 0)
        {
            run.Disposable = Disposable.Empty;
            return;
        }

        var duration = TimeSpan.FromSeconds(slots.Max(s => (double)s.Lines / s.FMax));
        void Send()
        {
            foreach (var slot in slots)
                SendResult(slot);
            if (continuous)
                run.Disposable = Scheduler.Schedule(duration, Send);
        }

        run.Disposable = Scheduler.Schedule(duration, Send);
    }

    void SendResult(Slot slot)
    {
        var amplitude = slot.Path switch
        {
            0 => VelocityAmplitude * 2 * Math.PI * Frequency / 9806.65,
            1 => VelocityAmplitude,
            _ => EnvelopeAmplitude
        };

        if (slot.View is 1 or 2)
            SendChunks(SpectrumIdentifier, slot, Spectrum(slot, amplitude));
        if (slot.View is 0 or 2)
            SendChunks(TwfIdentifier, slot, Waveform(slot, amplitude));

        var overall = new[]
        {
            (float)(amplitude / Math.Sqrt(2) * (1 + Noise * Jitter())),
            (float)(2 * amplitude * (1 + Noise * Jitter())),
            (float)(Temperature + 0.1 * Jitter())
        };
        dataTransfer.Notify(Packet(OverallIdentifier, slot, ToBytes(overall)));
    }

    /// <summary>
    /// Lines + 1 peak amplitudes, FMax / lines apart: the vibration's line at its amplitude (its
    /// neighbours at half with a Hanning window) over a noise floor.
    /// </summary>
    float[] Spectrum(Slot slot, double amplitude)
    {
        var step = (double)slot.FMax / slot.Lines;
        var peak = (int)Math.Round(Frequency / step);
        var values = new float[slot.Lines + 1];
        for (var i = 0; i < values.Length; i++)
        {
            var distance = Math.Abs(i - peak);
            var line = distance == 0 ? 1 : distance == 1 && slot.Window == 1 ? 0.5 : 0;
            values[i] = (float)(amplitude * (line + Noise * random.NextDouble()));
        }

        return values;
    }

    /// <summary>
    /// 2.56 * lines samples at 2.56 * FMax a second.
    /// </summary>
    float[] Waveform(Slot slot, double amplitude)
    {
        var sampleRate = slot.FMax * 2.56;
        var phase = random.NextDouble() * 2 * Math.PI;
        var values = new float[(int)(slot.Lines * 2.56)];
        for (var i = 0; i < values.Length; i++)
            values[i] = (float)(amplitude * (Math.Sin(2 * Math.PI * Frequency * i / sampleRate + phase) + Noise * Jitter()));
        return values;
    }

    /// <summary>
    /// At most 240 data bytes a packet, fewer when the MTU is smaller.
    /// </summary>
    void SendChunks(ushort identifier, Slot slot, float[] values)
    {
        var bytes = ToBytes(values);
        var size = Math.Min(ChunkSize, MtuSize - 3 - 4);
        for (var offset = 0; offset < bytes.Length; offset += size)
            dataTransfer.Notify(Packet(identifier, slot, bytes.AsSpan(offset, Math.Min(size, bytes.Length - offset)).ToArray()));
    }

    static byte[] Packet(ushort identifier, Slot slot, byte[] data)
    {
        var packet = new byte[4 + data.Length];
        BitConverter.GetBytes(identifier).CopyTo(packet, 0);
        packet[2] = slot.Path;
        packet[3] = slot.MeasurementId;
        data.CopyTo(packet, 4);
        return packet;
    }

    static byte[] ToBytes(float[] values)
    {
        var bytes = new byte[values.Length * sizeof(float)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    double Jitter() => random.NextDouble() * 2 - 1;

    /// <summary>
    /// One 9-byte slot of the measure command: enabled, view (0 waveform, 1 spectrum, 2 both, 3
    /// overall), FMax u16, lines u16, high-pass filter, window (1 Hanning), measurement id.
    /// </summary>
    record Slot(byte[] Bytes, byte Path)
    {
        public bool Enabled => Bytes[0] == 1;
        public byte View => Bytes[1];
        public int FMax => BitConverter.ToUInt16(Bytes, 2);
        public int Lines => BitConverter.ToUInt16(Bytes, 4);
        public byte Window => Bytes[7];
        public byte MeasurementId => Bytes[8];
    }
}
