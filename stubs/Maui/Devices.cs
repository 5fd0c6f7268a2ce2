// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): device facts, the display and
// vibration, as a desktop or CI host has them.
namespace Microsoft.Maui.Devices;

public static class DeviceInfo
{
    /// <summary>Neither Android nor iOS, so Android-only permission steps are skipped.</summary>
    public static DevicePlatform Platform => DevicePlatform.Unknown;

    public static Version Version => Environment.OSVersion.Version;

    public static string Name => Environment.MachineName;

    public static string Manufacturer => "Unknown";

    public static string Model => Environment.OSVersion.Platform.ToString();
}

public readonly struct DevicePlatform
{
    readonly string name;

    DevicePlatform(string name) => this.name = name;

    public static DevicePlatform Android { get; } = new("Android");

    public static DevicePlatform iOS { get; } = new("iOS");

    public static DevicePlatform Unknown { get; } = new("Unknown");

    public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.name == right.name;

    public static bool operator !=(DevicePlatform left, DevicePlatform right) => left.name != right.name;

    public override bool Equals(object obj) => obj is DevicePlatform other && other == this;

    public override int GetHashCode() => name?.GetHashCode() ?? 0;

    public override string ToString() => name ?? string.Empty;
}

public static class DeviceDisplay
{
    /// <summary>The host has no screen; this reports a 1080 x 1920 pixel portrait phone.</summary>
    public static DisplayInfo MainDisplayInfo => new(1920);
}

public readonly struct DisplayInfo
{
    internal DisplayInfo(double height) => Height = height;

    /// <summary>In pixels.</summary>
    public double Height { get; }
}

/// <summary>The host has no vibrator; both calls do nothing.</summary>
public static class Vibration
{
    public static void Vibrate() { }

    public static void Vibrate(TimeSpan duration) { }
}
