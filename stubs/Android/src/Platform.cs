// Stands in for the smaller Android namespaces of Mono.Android that the app calls: Animation,
// Views.Animations, Webkit, Net, Media, Locations, Provider, Bluetooth. Each keeps what it is given;
// the media player plays nothing, the location provider is off.
using Android.Content;
using Android.Views;

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener : Android.Runtime.IJavaObject
        {
            void OnAnimationStart(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationCancel(Animator animation);
            void OnAnimationRepeat(Animator animation);
        }
    }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationStart(Animator animation) { }
        public virtual void OnAnimationEnd(Animator animation) { }
        public virtual void OnAnimationCancel(Animator animation) { }
        public virtual void OnAnimationRepeat(Animator animation) { }
    }

}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public int RepeatCount { get; set; }
        public IAnimationListener listener;
        public void SetAnimationListener(IAnimationListener l) => listener = l;
        /// <summary>No frames here: the animation starts and ends at once.</summary>
        internal void RunOn(View view)
        {
            listener?.OnAnimationStart(this);
            view.Post(() => listener?.OnAnimationEnd(this));
        }
        public interface IAnimationListener : Android.Runtime.IJavaObject
        {
            void OnAnimationStart(Animation animation);
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
        }
    }

    public class AlphaAnimation : Animation { public AlphaAnimation(float fromAlpha, float toAlpha) { } }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id) => new Animation();
    }

    public class LinearInterpolator : Java.Lang.Object { }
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
        public void LoadUrl(string url) { Url = url; Data = null; client?.OnPageFinished(this, url); }
        public void LoadData(string data, string mimeType, string encoding) { Data = data; Url = null; client?.OnPageFinished(this, null); }
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Data = data; Url = baseUrl; client?.OnPageFinished(this, baseUrl); }
        WebViewClient client;
        public void SetWebViewClient(WebViewClient c) => client = c;
        public bool CanGoBack() => false;
        public void GoBack() { }
        public void Reload() { }
        public void Destroy() { }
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
        public bool DomStorageEnabled { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    public interface IWebResourceRequest : Android.Runtime.IJavaObject { Android.Net.Uri Url { get; } }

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
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Scheme => uri?.IsAbsoluteUri == true ? uri.Scheme : null;
        public string Path => uri?.IsAbsoluteUri == true ? uri.LocalPath : text;
        public string Host => uri?.IsAbsoluteUri == true ? uri.Host : null;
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
        public int CurrentPosition { get; private set; }
        public event EventHandler Completion;
        public event EventHandler Prepared;
        public void SetDataSource(string path) => source = path;
        public void SetDataSource(Context context, Android.Net.Uri uri) => source = uri.Path;
        public void Prepare()
        {
            Duration = WavMillis(source);
            Prepared?.Invoke(this, EventArgs.Empty);
        }
        public void PrepareAsync() => Prepare();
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
        public void Pause() { IsPlaying = false; playing?.Cancel(); }
        public void Stop() { IsPlaying = false; playing?.Cancel(); }
        public void Reset() { Stop(); source = null; }
        public void Release() => Stop();
        public void SeekTo(int msec) => CurrentPosition = msec;
        public void SetAudioStreamType(Stream streamtype) { }
        public void SetVolume(float left, float right) { }
        public bool Looping { get; set; }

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

    public enum Stream { Music = 3 }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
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
        public const string ActionSettings = "android.settings.SETTINGS";
    }

}

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
        public bool IsEnabled => Plugin.BluetoothLE.CrossBleAdapter.Current?.Status == Plugin.BluetoothLE.AdapterStatus.PoweredOn;
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
    }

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

    public enum GattWriteType { Default = 2, NoResponse = 1, Signed = 4 }
}

namespace Android.InputMethodServices
{
    public class InputMethodService : Android.Content.ContextWrapper { }
}
