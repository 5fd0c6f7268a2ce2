// The Android host's part that the app needs to run here: the Application, the activity stack and
// the lifecycle calls, results back to the caller, dialogs on screen, system services, the app's own
// folders and a print of the screen (the activity on top and the texts of its visible views).
using System.Text;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.ApplicationModel;

namespace Android.App
{
    public static class Host
    {
        static readonly List<Activity> stack = new();
        static readonly List<Dialog> dialogs = new();

        /// <summary>Every intent the app started that names no activity (a browser, a share sheet ...).</summary>
        public static List<Intent> ExternalIntents { get; } = new();

        public static Application Application { get; private set; }

        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }

        public static Activity Top { get { lock (stack) return stack.LastOrDefault(); } }

        public static IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }

        /// <summary>Creates the Application and runs its OnCreate on the main thread.</summary>
        public static T Create<T>() where T : Application
        {
            MainThread.UnhandledException = Android.Runtime.AndroidEnvironment.Raise;
            Microsoft.Maui.ApplicationModel.DataTransfer.Share.Platform = r => StartActivity(Application,
                Intent.CreateChooser(new Intent(Intent.ActionSend).SetType("text/plain").PutExtra(Intent.ExtraText, r.Text), r.Title), null, null);
            Plugin.BluetoothLE.GattCharacteristic.Platform = c => (new Android.Bluetooth.BluetoothGattCharacteristic(c),
                new Plugin.BluetoothLE.Internals.DeviceContext { Gatt = new Android.Bluetooth.BluetoothGatt() });
            // A new process: nothing of an earlier run is on screen, or left to run on the main thread.
            MainThread.NewProcess();
            lock (stack) stack.Clear();
            lock (dialogs) dialogs.Clear();
            lock (ExternalIntents) ExternalIntents.Clear();
            PopupWindow.Shown.Clear();
            lock (Google.Android.Material.Snackbar.Snackbar.Shown) Google.Android.Material.Snackbar.Snackbar.Shown.Clear();
            // The app's own folders, as a device gives them: what .NET reads on Linux for the home,
            // Personal (MyDocuments) and LocalApplicationData all name the app's data folder.
            var data = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
            foreach (var name in new[] { "BRILANOR_APPDATA", "HOME", "XDG_DOCUMENTS_DIR", "XDG_DATA_HOME" }) Environment.SetEnvironmentVariable(name, data);
            var app = (T)(typeof(T).GetConstructor(System.Type.EmptyTypes) is { } c ? c.Invoke(null)
                : Activator.CreateInstance(typeof(T), IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
            Application = app;
            Application.Context = app;
            Run(app.OnCreate);
            return app;
        }

        /// <summary>Starts an activity the way the launcher does, and waits until it has resumed.</summary>
        public static Activity Launch(System.Type activity)
        {
            StartActivity(Application, new Intent(Application, activity).AddFlags(ActivityFlags.NewTask), null, null);
            Idle();
            return Top;
        }

        /// <summary>Runs on the main thread and waits for it, with what it posted first.</summary>
        public static void Run(Action action)
        {
            MainThread.InvokeOnMainThreadAsync(action).GetAwaiter().GetResult();
            Idle();
        }

        /// <summary>Waits until the main thread has run everything queued before this call.</summary>
        public static void Idle()
        {
            if (MainThread.IsMainThread) return;
            for (var i = 0; i < 3; i++)
            {
                var done = new ManualResetEventSlim();
                MainLoop.Post(done.Set);
                done.Wait(TimeSpan.FromSeconds(30));
            }
        }

        internal static void StartActivity(Context from, Intent intent, int? requestCode, Action<Result, Intent> callback)
        {
            var caller = from as Activity;
            if (intent.ComponentType == null)
            {
                lock (ExternalIntents) ExternalIntents.Add(intent);
                return;
            }
            MainLoop.Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType)!;
                activity.Attach(new ContextImpl());
                activity.Intent = intent;
                activity.caller = caller;
                activity.requestCode = requestCode ?? -1;
                activity.resultCallback = callback;
                var below = Top;
                if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                {
                    foreach (var a in Activities) a.MarkFinishing();
                }
                lock (stack) stack.Add(activity);
                activity.PerformCreate(null);
                if (activity.IsFinishing) return;
                activity.PerformStart();
                activity.PerformResume();
                if (below != null && below.State == Activity.LifeState.Resumed)
                {
                    below.PerformPause();
                    below.PerformStop();
                }
                foreach (var a in Activities.Where(a => a != activity && (a.IsFinishing || NoHistory(a))))
                {
                    Destroy(a);
                }
            });
        }

        internal static void StartActivityFor(Activity from, Intent intent, int requestCode, AndroidX.Fragment.App.Fragment fragment) =>
            StartActivity(from, intent, null, (code, data) => fragment.OnActivityResult(requestCode, (int)code, data));

        static bool NoHistory(Activity a) =>
            (a.Intent.Flags & ActivityFlags.NoHistory) != 0 ||
            a.GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().Any(x => x.NoHistory);

        internal static void Finish(Activity activity)
        {
            activity.MarkFinishing();
            MainLoop.Post(() =>
            {
                var wasTop = Top == activity;
                Destroy(activity);
                if (activity.caller != null && activity.requestCode >= 0)
                {
                    activity.caller.PerformActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
                }
                activity.resultCallback?.Invoke(activity.resultCode, activity.resultData);
                var top = Top;
                if (wasTop && top != null && top.State != Activity.LifeState.Resumed)
                {
                    top.PerformRestart();
                    top.PerformStart();
                    top.PerformResume();
                }
            });
        }

        static void Destroy(Activity activity)
        {
            lock (stack)
            {
                if (!stack.Remove(activity)) return;
            }
            if (activity.State == Activity.LifeState.Resumed) activity.PerformPause();
            if (activity.State is Activity.LifeState.Paused or Activity.LifeState.Started) activity.PerformStop();
            activity.PerformDestroy();
            lock (dialogs) dialogs.RemoveAll(d => d.Context == activity);
        }

        internal static void ShowDialog(Dialog dialog) { lock (dialogs) dialogs.Add(dialog); }

        internal static void DismissDialog(Dialog dialog) { lock (dialogs) dialogs.Remove(dialog); }

        static readonly Dictionary<string, Java.Lang.Object> services = new();

        internal static Java.Lang.Object SystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        Context.LocationService => new Android.Locations.LocationManager(),
                        _ => null
                    };
                    services[name] = service;
                }
                return service;
            }
        }

        /// <summary>The screen as text: the activity on top, its visible texts, and any dialog or popup over it.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            var top = Top;
            var bar = (top as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar;
            sb.AppendLine("== " + (top?.GetType().Name ?? "(no activity)") + (top?.Title is { Length: > 0 } t ? " - " + t : "")
                + (bar is { OnWindow: true, Showing: true, Subtitle: { Length: > 0 } st } ? " - " + st : ""));
            if (top?.ContentView != null)
            {
                foreach (var text in Texts(top.ContentView)) sb.AppendLine("  " + text);
            }
            foreach (var d in Dialogs)
            {
                sb.AppendLine("  -- " + d.GetType().Name);
                foreach (var text in d.Texts()) sb.AppendLine("    " + text);
            }
            foreach (var popup in PopupWindow.Shown.ToList().Where(p => p.ContentView != null))
            {
                sb.AppendLine("  -- popup");
                foreach (var text in Texts(popup.ContentView)) sb.AppendLine("    " + text);
            }
            lock (Google.Android.Material.Snackbar.Snackbar.Shown)
            {
                foreach (var s in Google.Android.Material.Snackbar.Snackbar.Shown) sb.AppendLine("  (snackbar) " + s.Text);
            }
            return sb.ToString();
        }

        /// <summary>The texts of a view tree's visible views, depth first.</summary>
        public static IEnumerable<string> Texts(View view)
        {
            if (view.Visibility != ViewStates.Visible) yield break;
            var text = view.ScreenText();
            if (!string.IsNullOrWhiteSpace(text)) yield return text;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToList())
                {
                    foreach (var t in Texts(child)) yield return t;
                }
            }
        }
    }
}
