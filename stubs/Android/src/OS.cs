// Stands in for Android.OS of Mono.Android: Bundle keeps its values; the main Looper is the
// main thread of the Maui stand-in, and a Handler posts onto it.
using Microsoft.Maui.ApplicationModel;

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        protected readonly Dictionary<string, object> values = new();
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
        public void PutInt(string key, int value) => values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public void PutLong(string key, long value) => values[key] = value;
        public long GetLong(string key, long defaultValue = 0) => values.TryGetValue(key, out var v) && v is long l ? l : defaultValue;
        public void PutStringArrayList(string key, IList<string> value) => values[key] = value;
        public IList<string> GetStringArrayList(string key) => values.TryGetValue(key, out var v) ? v as IList<string> : null;
        public ICollection<string> KeySet() => values.Keys;
        public bool IsEmpty => values.Count == 0;
    }

    public class Bundle : BaseBundle, IParcelable
    {
        public Bundle() { }
        public Bundle(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public Java.Lang.Object GetParcelable(string key) => values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
        public void PutBundle(string key, Bundle value) => values[key] = value;
        public Bundle GetBundle(string key) => values.TryGetValue(key, out var v) ? v as Bundle : null;
        public void PutAll(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }
        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        internal void Put(string key, object value) => values[key] = value;
    }

    public interface IParcelable : Android.Runtime.IJavaObject { }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => MainThread.IsMainThread ? MainLooper : null;
        public bool IsCurrentThread => MainThread.IsMainThread;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(Action action) { MainLoop.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);
        public bool PostDelayed(Action action, long delayMillis) { MainLoop.PostDelayed(action, delayMillis, this); return true; }
        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => MainLoop.Cancel(this);
        public Looper Looper => Looper.MainLooper;
    }

    /// <summary>The main looper's queue: posted work always waits its turn on the main thread.</summary>
    public static class MainLoop
    {
        static readonly List<(object owner, CancellationTokenSource cts)> delayed = new();

        public static void Post(Action action) => MainThread.Enqueue(action);

        public static void PostDelayed(Action action, long delayMillis, object owner)
        {
            var cts = new CancellationTokenSource();
            lock (delayed) delayed.Add((owner, cts));
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)), cts.Token).ContinueWith(t =>
            {
                lock (delayed) delayed.RemoveAll(d => d.cts == cts);
                if (!t.IsCanceled) Post(action);
            });
        }

        public static void Cancel(object owner)
        {
            lock (delayed)
            {
                foreach (var d in delayed.Where(d => d.owner == owner)) d.cts.Cancel();
                delayed.RemoveAll(d => d.owner == owner);
            }
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        public static void KillProcess(int pid) => Environment.Exit(0);
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static string Manufacturer => "Host";
        public static string Model => Environment.MachineName;
        public static class VERSION
        {
            /// <summary>The host's Android version; a test may run the app on an older one.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public sealed class ParcelFileDescriptor : Java.Lang.Object
    {
        public const ParcelFileMode ModeReadOnly = ParcelFileMode.ReadOnly;
        ParcelFileDescriptor(string path) => Path = path;
        public string Path { get; }
        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode) =>
            file.Exists() ? new ParcelFileDescriptor(file.AbsolutePath) : throw new Java.IO.IOException("No such file: " + file);
        public void Close() { }
    }

    public enum ParcelFileMode { ReadOnly = 0x10000000 }
}
