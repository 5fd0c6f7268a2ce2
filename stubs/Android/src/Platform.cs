// Stands in for the smaller Android namespaces of Mono.Android that the app calls: Animation,
// Views.Animations, Webkit, Net, Media, Locations, Provider, Bluetooth. Each keeps what it is given;
// the media player plays nothing, the location provider is off.
using Android.Content;
using Android.Views;

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener : Android.Runtime.IJavaObject { }
    }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationStart(Animator animation) { }
        public virtual void OnAnimationEnd(Animator animation) { }
    }

}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object { }
}

namespace Android.Webkit
{
    public class WebView : Android.Widget.AbsoluteLayoutStub
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>What the view was asked to show: a URL, or HTML data.</summary>
        public string Url { get; private set; }
        public string Data { get; private set; }
        /// <summary>
        /// No client is ever assigned in this stub, so OnPageFinished is not called; Android loads
        /// asynchronously and reports each finished page to the WebViewClient set on the view.
        /// </summary>
        public void LoadUrl(string url) { Url = url; Data = null; client?.OnPageFinished(this, url); }
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Data = data; Url = baseUrl; client?.OnPageFinished(this, baseUrl); }
        WebViewClient client;
        internal override string ScreenText() => Data != null ? Android.Text.Html.PlainText(Data) : Url;
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

}

namespace Android.Widget
{
    /// <summary>The WebView's base in the stand-in: a plain view group.</summary>
    public class AbsoluteLayoutStub : Android.Views.ViewGroup
    {
        public AbsoluteLayoutStub(Context context) : base(context) { }
        public AbsoluteLayoutStub(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri uri;
        readonly string text;
        Uri(string text) { this.text = text; System.Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out uri); }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Media
{
    /// <summary>A player with no audio device: it keeps its source and state, and a started
    /// track completes when its length has passed (read from a WAV header, else at once).</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string source;
        CancellationTokenSource playing;
        public bool IsPlaying { get; private set; }
        public int Duration { get; private set; }
        /// <summary>
        /// This stays 0 while playing and jumps to Duration only when the track completes;
        /// Android's MediaPlayer advances it during playback. Non-WAV sources get a Duration of 0
        /// and complete at once.
        /// </summary>
        public int CurrentPosition { get; private set; }
        public event EventHandler Completion;
        public void SetDataSource(string path) => source = path;
        public void Prepare()
        {
            Duration = WavMillis(source);
        }
        public void Start()
        {
            IsPlaying = true;
            playing = new CancellationTokenSource();
            var token = playing.Token;
            Task.Delay(Duration, token).ContinueWith(t =>
            {
                if (t.IsCanceled) return;
                IsPlaying = false;
                CurrentPosition = Duration;
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }
        public void Stop() { IsPlaying = false; playing?.Cancel(); }
        public void Release() => Stop();

        static int WavMillis(string path)
        {
            try
            {
                var b = System.IO.File.ReadAllBytes(path);
                if (b.Length < 44 || b[0] != 'R' || b[8] != 'W') return 0;
                var byteRate = BitConverter.ToInt32(b, 28);
                return byteRate == 0 ? 0 : (int)((b.Length - 44) * 1000L / byteRate);
            }
            catch (IOException) { return 0; }
        }
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        /// <summary>A host without location services: no provider is on.</summary>
        public bool IsProviderEnabled(string provider) => false;
        public bool IsLocationEnabled => false;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
    }

}

namespace Android.Bluetooth
{
    /// <summary>A GATT connection: a write goes to the device's characteristic, unacknowledged
    /// when its write type says so.</summary>
    public class BluetoothGatt : Java.Lang.Object
    {
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var value = characteristic.Value;
            var write = characteristic.WriteType == GattWriteType.NoResponse
                ? characteristic.Owner.WriteWithoutResponse(value)
                : characteristic.Owner.Write(value);
            // Errors from the write are swallowed and true is always returned, with no write
            // callback; Android returns false when a write cannot be started and reports its
            // outcome to the BluetoothGattCallback.
            write.Subscribe(_ => { }, _ => { });
            return true;
        }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        internal BluetoothGattCharacteristic(Plugin.BluetoothLE.IGattCharacteristic owner) => Owner = owner;
        internal Plugin.BluetoothLE.IGattCharacteristic Owner { get; }
        public GattWriteType WriteType { get; set; }
        public bool SetValue(byte[] value) { Value = value; return true; }
        public byte[] Value { get; private set; }
    }

    public enum GattWriteType { NoResponse = 1 }
}

namespace Android.InputMethodServices
{
    public class InputMethodService : Android.Content.ContextWrapper { }
}
