// Stand-in for the maker's in-house Foundation SDK, which no package registry serves:
// platform facts, colours, crash notes, launch timing and a thread-safe list.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;

namespace Foundation;

public enum PlatformOS
{
    Unknown,
    iOS,
    Android
}

public interface IPlatformInfo
{
    string AppVersion { get; }
    string AppBuild { get; }
    string DeviceName { get; }
    string Manufacturer { get; }
    string Model { get; }
    PlatformOS PlatformOS { get; }
    Version PlatformVersion { get; }
}

public static class Colors
{
    public static readonly Color CALNORABlue = Color.FromArgb(0x00, 0x5E, 0xB8);
    public static readonly Color Primary600CALNORABlue = Color.FromArgb(0x00, 0x5E, 0xB8);
    public static readonly Color LightBlue = Color.FromArgb(0xE5, 0xF1, 0xFC);
    public static readonly Color Good600 = Color.FromArgb(0x2E, 0x8B, 0x57);
    public static readonly Color Danger600 = Color.FromArgb(0xD3, 0x2F, 0x2F);
    public static readonly Color LightDanger = Color.FromArgb(0xFD, 0xEC, 0xEC);
    public static readonly Color Alert400 = Color.FromArgb(0xFF, 0xB3, 0x00);
    public static readonly Color Warning500 = Color.FromArgb(0xF5, 0x9E, 0x0B);
    public static readonly Color LightWarning = Color.FromArgb(0xFE, 0xF5, 0xE1);
    public static readonly Color Gray700 = Color.FromArgb(0x4A, 0x4A, 0x4A);
    public static readonly Color TextBlack = Color.FromArgb(0x21, 0x21, 0x21);
    public static readonly Color White = Color.FromArgb(0xFF, 0xFF, 0xFF);
}

/// <summary>Key/value notes kept for a crash report.</summary>
public static class CrashDebugInfo
{
    private static readonly ConcurrentDictionary<string, string> values = new();

    public static IReadOnlyDictionary<string, string> Values => values;

    public static void AddOrUpdate(string key, string value) => values[key] = value;
}

/// <summary>Times the app's launch, from process start until Stop is called.</summary>
public class PerfWatch
{
    public static PerfWatch Launch { get; } = new PerfWatch(Process.GetCurrentProcess().StartTime.ToUniversalTime());

    private readonly DateTime startedAt;
    private DateTime? stoppedAt;

    public PerfWatch(DateTime startedAt)
    {
        this.startedAt = startedAt;
    }

    public void Stop() => stoppedAt ??= DateTime.UtcNow;

    public string TotalElapsed() => ((stoppedAt ?? DateTime.UtcNow) - startedAt).TotalMilliseconds.ToString("0") + " ms";
}

/// <summary>List guarded by a lock; All() returns a snapshot that may be enumerated freely.</summary>
public class ConcurrentList<T>
{
    private readonly List<T> items = new();

    public void Add(T item)
    {
        lock (items) items.Add(item);
    }

    public bool Remove(T item)
    {
        lock (items) return items.Remove(item);
    }

    public int RemoveAll(Predicate<T> match)
    {
        lock (items) return items.RemoveAll(match);
    }

    public void Clear()
    {
        lock (items) items.Clear();
    }

    public List<T> All()
    {
        lock (items) return new List<T>(items);
    }
}
