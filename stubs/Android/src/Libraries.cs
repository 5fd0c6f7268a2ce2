// Stands in for the Android sides of the libraries the app uses: SkiaSharp.Views.Android (a canvas
// view painting on an SKSurface), OxyPlot.Android (a view keeping its PlotModel), Plugin.AudioRecorder
// (a host without a microphone records silence, as a WAV file of the recorded length), MSAL's
// Android helper, Maui Essentials' Platform, the Android classes of Plugin.BluetoothLE, and EXIF
// reading for Android.Media.ExifInterface.
using Android.Content;
using Android.Util;

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    /// <summary>Paints on an offscreen surface of the view's size when it is invalidated.</summary>
    public class SKCanvasView : global::Android.Views.View
    {
        public SKCanvasView(Context context) : base(context) { }
        public SKCanvasView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SKCanvasView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        protected SKCanvasView(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public SKSize CanvasSize { get; private set; }
        public void InvalidateSurface() => Invalidate();
        public override void Invalidate()
        {
            var info = new SKImageInfo(Math.Max(Width, 100), Math.Max(Height, 100));
            using var surface = SKSurface.Create(info);
            CanvasSize = new SKSize(info.Width, info.Height);
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        }
        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);
    }
}

namespace OxyPlot.Android
{
    public class PlotView : global::Android.Views.View
    {
        public PlotView(Context context) : base(context) { }
        public PlotModel Model { get; set; }
        internal override string ScreenText() => Model?.Title;
    }
}

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        const int SampleRate = 16000;
        DateTime started;
        string file;
        CancellationTokenSource timeout;
        public bool StopRecordingAfterTimeout { get; set; }
        public bool StopRecordingOnSilence { get; set; } = true;
        public TimeSpan TotalAudioTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public string FilePath { get; set; }
        public bool IsRecording { get; private set; }
        public event EventHandler<string> AudioInputReceived;

        public Task<Task<string>> StartRecording()
        {
            started = DateTime.UtcNow;
            IsRecording = true;
            var done = new TaskCompletionSource<string>();
            AudioInputReceived += (s, path) => done.TrySetResult(path);
            if (StopRecordingAfterTimeout)
            {
                timeout = new CancellationTokenSource();
                Task.Delay(TotalAudioTimeout, timeout.Token).ContinueWith(t => { if (!t.IsCanceled) _ = StopRecording(); });
            }
            return Task.FromResult(done.Task);
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            if (!IsRecording) return Task.CompletedTask;
            IsRecording = false;
            timeout?.Cancel();
            var seconds = Math.Min((DateTime.UtcNow - started).TotalSeconds, TotalAudioTimeout.TotalSeconds);
            file = FilePath ?? Path.Combine(Path.GetTempPath(), "recording-" + Guid.NewGuid().ToString("N") + ".wav");
            File.WriteAllBytes(file, SilentWav((int)(seconds * SampleRate)));
            if (continueProcessing) Task.Run(() => AudioInputReceived?.Invoke(this, file));
            return Task.CompletedTask;
        }

        public Stream GetAudioFileStream() => file == null ? null : File.OpenRead(file);

        /// <summary>16-bit mono PCM with the given number of (zero) samples.</summary>
        static byte[] SilentWav(int samples)
        {
            var data = samples * 2;
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            w.Write("RIFF"u8.ToArray()); w.Write(36 + data); w.Write("WAVEfmt "u8.ToArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8.ToArray()); w.Write(data); w.Write(new byte[data]);
            return m.ToArray();
        }
    }
}

namespace Microsoft.Identity.Client
{
    /// <summary>MSAL's Android helper: hands a finished interactive sign-in back to MSAL. There is
    /// no browser sign-in on this host, so nothing waits for it.</summary>
    public static class AuthenticationContinuationHelper
    {
        public static void SetAuthenticationContinuationEventArgs(int requestCode, global::Android.App.Result resultCode, Intent data) { }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Context AppContext { get; private set; }
        public static global::Android.App.Activity CurrentActivity => global::Android.App.Host.Top;
        public static void Init(global::Android.App.Application application) => AppContext = application;
    }
}

namespace Plugin.BluetoothLE.Internals
{
    public class DeviceContext
    {
        public global::Android.Bluetooth.BluetoothGatt Gatt { get; set; }
    }
}

namespace Android.Media
{
    public enum Orientation { Undefined = 0, Rotate180 = 3, FlipVertical = 4, Rotate90 = 6, Rotate270 = 8 }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly int orientation;
        public ExifInterface(string filename) => orientation = ExifReader.Orientation(File.ReadAllBytes(filename));
        public ExifInterface(System.IO.Stream stream) { var m = new MemoryStream(); stream.CopyTo(m); orientation = ExifReader.Orientation(m.ToArray()); }
        readonly Dictionary<string, string> set = new();
        public int GetAttributeInt(string tag, int defaultValue) =>
            set.TryGetValue(tag, out var v) && int.TryParse(v, out var i) ? i : tag == TagOrientation && orientation > 0 ? orientation : defaultValue;
        public string GetAttribute(string tag) => set.TryGetValue(tag, out var v) ? v : tag == TagOrientation && orientation > 0 ? orientation.ToString() : null;
        public void SetAttribute(string tag, string value) => set[tag] = value;
        /// <summary>Tags are kept with the object; nothing is written into the file here.</summary>
        public void SaveAttributes() { }
    }

    /// <summary>Reads the orientation tag (0x0112) from a JPEG's EXIF block; 0 when there is none.</summary>
    static class ExifReader
    {
        internal static int Orientation(byte[] d)
        {
            for (var i = 2; i + 4 < d.Length && d[i] == 0xFF; i += 2 + (d[i + 2] << 8 | d[i + 3]))
            {
                if (d[i + 1] != 0xE1 || i + 10 >= d.Length || d[i + 4] != 'E' || d[i + 5] != 'x') continue;
                var t = i + 10;
                var le = d[t] == 'I';
                int U16(int p) => le ? d[p] | d[p + 1] << 8 : d[p] << 8 | d[p + 1];
                int U32(int p) => le ? U16(p) | U16(p + 2) << 16 : U16(p) << 16 | U16(p + 2);
                var ifd = t + U32(t + 4);
                for (var e = 0; e < U16(ifd) && ifd + 14 + e * 12 <= d.Length; e++)
                {
                    var entry = ifd + 2 + e * 12;
                    if (U16(entry) == 0x0112) return U16(entry + 8);
                }
            }
            return 0;
        }
    }
}

namespace ZXing.Mobile
{
    /// <summary>The camera scanner. A host camera is a device: the code held in front of it is given
    /// to Camera.Show, and a running scan returns it as the decoded result.</summary>
    public class MobileBarcodeScanner
    {
        static TaskCompletionSource<ZXing.Result> scanning;
        public bool UseCustomOverlay { get; set; }
        public global::Android.Views.View CustomOverlay { get; set; }
        public bool IsTorchOn { get; private set; }

        public Task<ZXing.Result> Scan()
        {
            scanning = new TaskCompletionSource<ZXing.Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            return scanning.Task;
        }

        public void Torch(bool on) => IsTorchOn = on;

        public static class Camera
        {
            /// <summary>Whether a scan is waiting for a code.</summary>
            public static bool Scanning => scanning is { Task.IsCompleted: false };

            /// <summary>A QR code in front of the camera: a running scan reads its text.</summary>
            public static void Show(string text) =>
                scanning?.TrySetResult(new ZXing.Result(text, System.Text.Encoding.UTF8.GetBytes(text), null, ZXing.BarcodeFormat.QR_CODE));
        }
    }
}
