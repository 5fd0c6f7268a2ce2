// Stands in for Android.App of Mono.Android. Host does the Android host's part: it keeps the
// Application and the activity stack, creates an activity for an intent (with its base context and
// the window's content frame, android.R.id.content) and runs its lifecycle on the main thread,
// hands results back, and prints what is on screen.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>The running Application, set by the host before OnCreate.</summary>
        public static Context Context { get; internal set; }
        public virtual void OnCreate() { }
    }

    public partial class Activity : ContextThemeWrapper
    {
        internal Activity caller;
        internal int requestCode = -1;
        internal Action<Result, Intent> resultCallback;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        Android.Widget.FrameLayout contentFrame;

        public Intent Intent { get; set; } = new Intent();
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public virtual Window Window { get; } = new Window();
        public virtual IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public string Title { get; set; }
        internal LifeState State { get; set; }
        internal enum LifeState { Created, Started, Resumed, Paused, Stopped, Destroyed }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRestart() { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnTopResumedActivityChanged(bool isTopResumedActivity) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public virtual void SetContentView(View view)
        {
            ContentView.RemoveAllViews();
            ContentView.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => ContentView.FindViewById<T>(id);
        public View FindViewById(int id) => FindViewById<View>(id);

        public void RunOnUiThread(Action action) => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(action);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public virtual void Finish() => Host.Finish(this);
        /// <summary>
        /// Does nothing in this stub, whereas Android applies the given transition animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        // The lifecycle as the host drives it.
        internal void PerformCreate(Bundle state) { OnCreate(state); State = LifeState.Created; OnPostCreate(state); }
        internal void PerformStart() { OnStart(); State = LifeState.Started; }
        internal void PerformResume() { OnResume(); State = LifeState.Resumed; OnTopResumedActivityChanged(true); OnWindowFocusChanged(true); }
        internal void PerformPause() { OnPause(); State = LifeState.Paused; }
        internal void PerformStop() { OnStop(); State = LifeState.Stopped; }
        internal void PerformRestart() { OnRestart(); }
        internal void PerformDestroy() { IsFinishing = true; OnDestroy(); IsDestroyed = true; State = LifeState.Destroyed; }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal void MarkFinishing() => IsFinishing = true;
        /// <summary>The window's content frame (android.R.id.content): the content view and the fragments added to it.</summary>
        internal Android.Widget.FrameLayout ContentView
        {
            get
            {
                if (contentFrame == null)
                {
                    contentFrame = new Android.Widget.FrameLayout(this) { Id = Android.Resource.Id.Content };
                    contentFrame.AttachToActivity(this);
                }
                return contentFrame;
            }
        }
    }

    public class ContextThemeWrapper : ContextWrapper { }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) => Context = context;
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        internal View contentView;
        public event EventHandler DismissEvent;
        public virtual void SetContentView(View view) => contentView = view;
        public T FindViewById<T>(int id) where T : View => contentView?.FindViewById<T>(id);
        /// <summary>The view that takes what is typed: a window focuses its first focusable view when shown.</summary>
        public View CurrentFocus => contentView == null ? null : FirstFocusable(contentView);
        static View FirstFocusable(View v) => v.Focusable ? v : (v as ViewGroup)?.Children.Select(FirstFocusable).FirstOrDefault(f => f != null);
        public virtual void Show() { IsShowing = true; Host.ShowDialog(this); }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Host.DismissDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            dismissListener?.OnDismiss(this);
        }
        /// <summary>
        /// Only stored in this stub; nothing here cancels the dialog on back press or on an outside
        /// touch, as Android does for a cancelable dialog.
        /// </summary>
        public void SetCancelable(bool flag) => Cancelable = flag;
        public bool Cancelable { get; private set; } = true;
        IDialogInterfaceOnCancelListener cancelListener;
        IDialogInterfaceOnDismissListener dismissListener;
        /// <summary>
        /// The listener is stored but never called in this stub; on Android it runs when the dialog
        /// is cancelled.
        /// </summary>
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
        /// <summary>What the dialog shows, for the host's print of the screen.</summary>
        internal virtual IEnumerable<string> Texts() => contentView == null ? Array.Empty<string>() : Host.Texts(contentView);
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context) { }
        internal string title, message;
        internal string[] items;
        internal readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> buttons = new();
        internal EventHandler<DialogClickEventArgs> itemsHandler;
        readonly Dictionary<int, Android.Widget.Button> buttonViews = new();

        public Android.Widget.Button GetButton(int whichButton)
        {
            if (!buttons.ContainsKey(whichButton)) return null;
            if (!buttonViews.TryGetValue(whichButton, out var b))
            {
                b = new Android.Widget.Button(Context) { Text = buttons[whichButton].text };
                b.Click += (s, e) => Press(whichButton);
                buttonViews[whichButton] = b;
            }
            return b;
        }

        /// <summary>A press on one of the dialog's buttons (DialogInterface.ButtonPositive ...): its handler runs, then the dialog is dismissed.</summary>
        public void Press(int whichButton)
        {
            buttons[whichButton].handler?.Invoke(this, new DialogClickEventArgs(whichButton));
            Dismiss();
        }

        /// <summary>The dialog's list items, as shown.</summary>
        public IReadOnlyList<string> Items => items ?? Array.Empty<string>();

        /// <summary>A pick of one of the dialog's list items: its handler runs, then the dialog is dismissed.</summary>
        public void PickItem(int which)
        {
            itemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        internal override IEnumerable<string> Texts() =>
            new[] { title, message }.Concat(items ?? Array.Empty<string>()).Concat(base.Texts())
                .Concat(buttons.Values.Select(b => "[" + b.text + "]")).Where(t => !string.IsNullOrEmpty(t));

        public class Builder : Java.Lang.Object
        {
            protected readonly AlertDialog dialog;
            protected Builder(AlertDialog dialog) => this.dialog = dialog;
            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetMessage(string message) { dialog.message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetView(View view) { dialog.contentView = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[DialogInterface.ButtonPositive] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[DialogInterface.ButtonNegative] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[DialogInterface.ButtonNeutral] = (text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.items = items; dialog.itemsHandler = handler; return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { dialog.SetOnCancelListener(listener); return this; }
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

}
