// Stands in for Android.Content of Mono.Android: Context answers from the app's own resources
// (Resources), starting an activity goes to the host (Android.App.Host), Intent keeps its extras.
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Res.Resources Resources => Res.Resources.App;
        public virtual string PackageName => Res.Resources.App.PackageName;
        public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public virtual Res.Resources.Theme Theme { get; } = new Res.Resources.Theme();
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id, Theme);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        // A context's inflater inflates with its own resources; the other services are the host's.
        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == LayoutInflaterService ? Android.Views.LayoutInflater.From(this) : Android.App.Host.SystemService(name);
        public virtual void StartActivity(Intent intent) => Android.App.Host.StartActivity(this, intent, null, null);
        public void StartActivity(System.Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public Context BaseContext { get; private set; }
        /// <summary>
        /// This stub stores each base it is given. Android's ContextWrapper throws
        /// IllegalStateException once a base context is already set.
        /// </summary>
        protected virtual void AttachBaseContext(Context @base) => BaseContext = @base;
        internal void Attach(Context @base) => AttachBaseContext(@base);
    }

    /// <summary>The host's own context that it puts behind an activity it creates.</summary>
    sealed class ContextImpl : Context { }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000, MultipleTask = 0x08000000, NewTask = 0x10000000,
        ClearTask = 0x00008000, MatchExternal = 0x00000800
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, System.Type type) => ComponentType = type;

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        /// <summary>The activity class the intent names, if any.</summary>
        public System.Type ComponentType { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Extras.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, int value) { Extras.PutInt(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);
        /// <summary>
        /// The target comes back unchanged in this stub. On Android, a new chooser intent is
        /// returned that wraps the target.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => target;
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject { }

    public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }

    public enum DialogButtonType { Positive = -1, Neutral = -3 }

    public class ActivityNotFoundException : Java.Lang.Exception { }

    public static class DialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;
        public const int ButtonNeutral = -3;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCameraAny = "android.hardware.camera.any";

        /// <summary>No other app is installed on this host.</summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == Res.Resources.App.PackageName ? new Intent(Intent.ActionMain) : null;

        /// <summary>The host's one device feature here is its camera (ZXing.Mobile's scanner).</summary>
        public bool HasSystemFeature(string name) => name == FeatureCameraAny;
    }
}
