// Stands in for Android.OS of Mono.Android: Bundle keeps its values; the main Looper is the
// main thread of the Maui stand-in, and a Handler posts onto it.
using Microsoft.Maui.ApplicationModel;

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        protected readonly Dictionary<string, object> values = new();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public void PutInt(string key, int value) => values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public ICollection<string> KeySet() => values.Keys;
    }

    public class Bundle : BaseBundle, IParcelable
    {
        public Bundle() { }
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public Java.Lang.Object GetParcelable(string key) => values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
    }

    public interface IParcelable : Android.Runtime.IJavaObject { }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public bool IsCurrentThread => MainThread.IsMainThread;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored: every Handler here posts onto the main loop, whereas an Android
        /// Handler runs its work on the thread of the looper it was given, or of the thread that
        /// created it.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { MainLoop.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { MainLoop.PostDelayed(action, delayMillis); return true; }
        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);
        public Looper Looper => Looper.MainLooper;
    }

    /// <summary>The main looper's queue: posted work always waits its turn on the main thread.</summary>
    public static class MainLoop
    {
        public static void Post(Action action) => MainThread.Enqueue(action);

        public static void PostDelayed(Action action, long delayMillis) =>
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ => Post(action));
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
    }

    public enum BuildVersionCodes { N = 24, O = 26, P = 28, R = 30, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The host's Android version; a test may run the app on an older one.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public sealed class ParcelFileDescriptor : Java.Lang.Object
    {
        ParcelFileDescriptor(string path) => Path = path;
        public string Path { get; }
        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode) =>
            file.Exists() ? new ParcelFileDescriptor(file.AbsolutePath) : throw new Java.IO.IOException("No such file: " + file);
    }

    public enum ParcelFileMode { ReadOnly = 0x10000000 }
}
