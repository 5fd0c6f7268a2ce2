// Stands in for AndroidX.Fragment, AndroidX.Activity and AndroidX.Lifecycle: fragments run their
// lifecycle with their host, a transaction puts a fragment's view into its container (and the back
// stack undoes it), dialogs show over the activity, back presses reach the registered callbacks,
// results of started activities reach their callbacks.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Lifecycle;

namespace AndroidX.Lifecycle
{
    public class Lifecycle : Java.Lang.Object
    {
        State state = State.Initialized;
        public State CurrentState { get => state; internal set { state = value; Changed?.Invoke(); } }
        /// <summary>The owner's observers (the fragment manager's result listeners).</summary>
        internal event Action Changed;
        public sealed class State : Java.Lang.Object
        {
            readonly int order;
            State(int order) => this.order = order;
            public static State Destroyed { get; } = new State(0);
            public static State Initialized { get; } = new State(1);
            public static State Created { get; } = new State(2);
            public static State Started { get; } = new State(3);
            public static State Resumed { get; } = new State(4);
            public bool IsAtLeast(State state) => order >= state.order;
        }
    }

    public interface ILifecycleOwner : Android.Runtime.IJavaObject { Lifecycle Lifecycle { get; } }
}

namespace AndroidX.Activity
{
    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        protected OnBackPressedCallback(bool enabled) => Enabled = enabled;
        public bool Enabled { get; set; }
        public abstract void HandleOnBackPressed();
        internal OnBackPressedDispatcher dispatcher;
    }

    public class OnBackPressedDispatcher : Java.Lang.Object
    {
        internal readonly List<OnBackPressedCallback> callbacks = new();
        readonly Action fallback;
        internal OnBackPressedDispatcher(Action fallback) => this.fallback = fallback;
        public void AddCallback(OnBackPressedCallback callback) { callback.dispatcher = this; callbacks.Add(callback); }
        /// <summary>
        /// The owner is ignored in this stub. In AndroidX the callback only counts while the owner
        /// is started, and it is removed when the owner is destroyed.
        /// </summary>
        public void AddCallback(ILifecycleOwner owner, OnBackPressedCallback callback) => AddCallback(callback);
        public bool HasEnabledCallbacks() => callbacks.Any(c => c.Enabled);
        /// <summary>The newest enabled callback handles the press, else the activity finishes.</summary>
        public void OnBackPressed()
        {
            var callback = callbacks.LastOrDefault(c => c.Enabled);
            if (callback != null) callback.HandleOnBackPressed(); else fallback();
        }
    }

    public class ComponentActivity : global::Android.App.Activity, ILifecycleOwner, AndroidX.Core.View.IMenuHost, Result.IActivityResultCaller
    {
        public ComponentActivity() => OnBackPressedDispatcher = new OnBackPressedDispatcher(() => base.OnBackPressed());
        public Lifecycle.Lifecycle Lifecycle { get; } = new Lifecycle.Lifecycle();
        public OnBackPressedDispatcher OnBackPressedDispatcher { get; }
        public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();

        readonly List<AndroidX.Core.View.IMenuProvider> menuProviders = new();
        /// <summary>The options menu as the providers and OnCreateOptionsMenu fill it.</summary>
        public Menu OptionsMenu { get; } = new Menu();
        public void AddMenuProvider(AndroidX.Core.View.IMenuProvider provider) { menuProviders.Add(provider); InvalidateMenu(); }
        /// <summary>
        /// The owner and state are ignored in this stub, so the provider stays for good. AndroidX
        /// only shows it while the owner is at least at that state, and drops it on destroy.
        /// </summary>
        public void AddMenuProvider(AndroidX.Core.View.IMenuProvider provider, ILifecycleOwner owner, Lifecycle.Lifecycle.State state) => AddMenuProvider(provider);
        public void InvalidateMenu()
        {
            OptionsMenu.Clear();
            OnCreateOptionsMenu(OptionsMenu);
            foreach (var p in menuProviders.ToList()) p.OnCreateMenu(OptionsMenu, MenuInflater);
            OnPrepareOptionsMenu(OptionsMenu);
            foreach (var p in menuProviders.ToList()) p.OnPrepareMenu(OptionsMenu);
        }

        /// <summary>A tap on an item of the options menu (or the toolbar's home button).</summary>
        public bool SelectMenuItem(int id)
        {
            var item = OptionsMenu.FindItem(id) ?? new MenuItem(id, null);
            foreach (var p in menuProviders.ToList()) if (p.OnMenuItemSelected(item)) return true;
            return OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Lifecycle.CurrentState = AndroidX.Lifecycle.Lifecycle.State.Created; }
        protected override void OnStart() { base.OnStart(); Lifecycle.CurrentState = AndroidX.Lifecycle.Lifecycle.State.Started; }
        protected override void OnResume() { base.OnResume(); Lifecycle.CurrentState = AndroidX.Lifecycle.Lifecycle.State.Resumed; InvalidateMenu(); }
        protected override void OnPause() { base.OnPause(); Lifecycle.CurrentState = AndroidX.Lifecycle.Lifecycle.State.Started; }
        protected override void OnStop() { base.OnStop(); Lifecycle.CurrentState = AndroidX.Lifecycle.Lifecycle.State.Created; }
        protected override void OnDestroy() { base.OnDestroy(); Lifecycle.CurrentState = AndroidX.Lifecycle.Lifecycle.State.Destroyed; }
    }
}

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback : Android.Runtime.IJavaObject { void OnActivityResult(Java.Lang.Object result); }

    public interface IActivityResultCaller : Android.Runtime.IJavaObject { }

    public class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Intent data) { ResultCode = resultCode; Data = data; }
        public int ResultCode { get; }
        public Intent Data { get; }
    }

    public class ActivityResultLauncher : Java.Lang.Object
    {
        readonly Context context;
        readonly Contract.ActivityResultContract contract;
        readonly IActivityResultCallback callback;
        internal ActivityResultLauncher(Context context, Contract.ActivityResultContract contract, IActivityResultCallback callback)
        {
            this.context = context;
            this.contract = contract;
            this.callback = callback;
        }
        /// <summary>
        /// The contract is never consulted in this stub, and the input must itself be an Intent.
        /// AndroidX has the contract build the intent and parse the result.
        /// </summary>
        public void Launch(Java.Lang.Object input) =>
            Host.StartActivity(context, (Intent)input, null, (code, data) => callback.OnActivityResult(new ActivityResult((int)code, data)));
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract class ActivityResultContract : Java.Lang.Object { }

    public static class ActivityResultContracts
    {
        public class StartActivityForResult : ActivityResultContract { }
    }
}

namespace AndroidX.Fragment.App
{
    public interface IFragmentResultListener : Android.Runtime.IJavaObject { void OnFragmentResult(string requestKey, Bundle result); }

    public partial class Fragment : Java.Lang.Object, ILifecycleOwner, View.IOnClickListener
    {
        public Fragment() { }
        readonly int contentLayoutId_;
        internal FragmentManager manager;
        internal int containerId;
        internal bool created;
        FragmentManager child;

        public FragmentActivity Activity => manager?.Activity;
        public Context Context => Activity;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public bool IsAdded => manager != null && !removing;
        public bool IsHidden { get; internal set; }
        public bool IsResumed { get; internal set; }
        internal bool removing;
        public Lifecycle.Lifecycle Lifecycle { get; } = new Lifecycle.Lifecycle();
        public FragmentManager ParentFragmentManager => manager ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not associated with a fragment manager.");
        public FragmentManager ChildFragmentManager => child ??= new FragmentManager(this);
        /// <summary>
        /// This gives the app's resources even before the fragment is attached. AndroidX goes
        /// through RequireContext and throws when the fragment is detached.
        /// </summary>
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.App;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);
        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException($"Fragment {this} not attached to an activity.");
        public Context RequireContext() => RequireActivity();
        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivityFor(RequireActivity(), intent, requestCode, this);
        public AndroidX.Activity.Result.ActivityResultLauncher RegisterForActivityResult(AndroidX.Activity.Result.Contract.ActivityResultContract contract, AndroidX.Activity.Result.IActivityResultCallback callback) =>
            new AndroidX.Activity.Result.ActivityResultLauncher(new LazyContext(this), contract, callback);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            contentLayoutId_ != 0 ? inflater.Inflate(contentLayoutId_, container, false) : null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnClick(View v) { }

        /// <summary>The context of a launcher registered before the fragment is attached.</summary>
        sealed class LazyContext : ContextWrapper
        {
            readonly Fragment fragment;
            internal LazyContext(Fragment fragment) => this.fragment = fragment;
            internal Context Target => fragment.RequireActivity();
            public override void StartActivity(Intent intent) => Target.StartActivity(intent);
        }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(RequireContext());
        public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
        public virtual void Dismiss() => manager?.BeginTransaction().Remove(this).Commit();
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }

        internal void ShowDialog()
        {
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            if (View != null) Dialog.SetContentView(View);
            Dialog.SetOnCancelListener(this);
            Dialog.DismissEvent += (s, e) => { OnDismiss(Dialog); if (IsAdded) Dismiss(); };
            Dialog.Show();
        }

        internal void HideDialog() => Dialog?.Dismiss();
    }

    public class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        FragmentManager supportFragmentManager;
        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);
        protected override void OnStart() { base.OnStart(); SupportFragmentManager.Dispatch(Lifecycle.CurrentState); }
        protected override void OnResume() { base.OnResume(); SupportFragmentManager.Dispatch(Lifecycle.CurrentState); }
        protected override void OnPause() { base.OnPause(); SupportFragmentManager.Dispatch(Lifecycle.CurrentState); }
        protected override void OnStop() { base.OnStop(); SupportFragmentManager.Dispatch(Lifecycle.CurrentState); }
        protected override void OnDestroy() { SupportFragmentManager.Dispatch(AndroidX.Lifecycle.Lifecycle.State.Destroyed); base.OnDestroy(); }
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] global::Android.App.Result resultCode, Intent data) { }
        public override void OnBackPressed()
        {
            if (OnBackPressedDispatcher.HasEnabledCallbacks() || !SupportFragmentManager.PopBackStackImmediate()) base.OnBackPressed();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> fragments = new();
        readonly Stack<(string name, List<Action> undo)> backStack = new();
        readonly Dictionary<string, (ILifecycleOwner owner, IFragmentResultListener listener)> resultListeners = new();
        readonly Dictionary<string, Bundle> pendingResults = new();
        internal FragmentManager(FragmentActivity activity) => this.activity = activity;
        internal FragmentManager(Fragment parent) => ParentFragment = parent;
        readonly FragmentActivity activity;
        internal FragmentActivity Activity => activity ?? ParentFragment?.Activity;
        internal Fragment ParentFragment { get; }

        public IList<Fragment> Fragments => fragments.ToList();
        public int BackStackEntryCount => backStack.Count;
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public void PopBackStack() => MainPost(() => PopBackStackImmediate());
        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            var (_, undo) = backStack.Pop();
            for (var i = undo.Count - 1; i >= 0; i--) undo[i]();
            return true;
        }

        /// <summary>The listener observes its owner: a result set before reaches it once the owner has started.</summary>
        public void SetFragmentResultListener(string requestKey, ILifecycleOwner lifecycleOwner, IFragmentResultListener listener)
        {
            resultListeners[requestKey] = (lifecycleOwner, listener);
            // This handler is never removed in this stub. AndroidX drops the listener once its
            // owner is destroyed.
            lifecycleOwner.Lifecycle.Changed += () => DeliverPending(requestKey, lifecycleOwner);
            MainPost(() => DeliverPending(requestKey, lifecycleOwner));
        }
        void DeliverPending(string requestKey, ILifecycleOwner owner)
        {
            if (resultListeners.TryGetValue(requestKey, out var l) && l.owner == owner && Started(owner) && pendingResults.Remove(requestKey, out var pending))
            {
                l.listener.OnFragmentResult(requestKey, pending);
            }
        }
        static bool Started(ILifecycleOwner owner) => owner.Lifecycle.CurrentState.IsAtLeast(AndroidX.Lifecycle.Lifecycle.State.Started);
        public void SetFragmentResult(string requestKey, Bundle result)
        {
            if (resultListeners.TryGetValue(requestKey, out var l) && Started(l.owner)) l.listener.OnFragmentResult(requestKey, result);
            else pendingResults[requestKey] = result;
        }

        static void MainPost(Action action) => Android.OS.MainLoop.Post(action);

        ViewGroup Container(int id) =>
            id == 0 ? null :
            (ParentFragment?.View?.FindViewById<ViewGroup>(id) ?? Activity?.FindViewById<ViewGroup>(id))
            ?? throw new Java.Lang.IllegalStateException($"No view found for id 0x{id:x} for fragment");

        AndroidX.Lifecycle.Lifecycle.State HostState =>
            ParentFragment?.Lifecycle.CurrentState ?? Activity?.Lifecycle.CurrentState ?? AndroidX.Lifecycle.Lifecycle.State.Initialized;

        internal void Add(Fragment f, int containerId, string tag)
        {
            f.manager = this;
            f.removing = false;
            f.containerId = containerId;
            f.Tag = tag ?? f.Tag;
            fragments.Add(f);
            MoveTo(f, HostState);
        }

        internal void Remove(Fragment f, bool destroy)
        {
            if (!fragments.Contains(f)) return;
            f.removing = true;
            MoveTo(f, destroy ? AndroidX.Lifecycle.Lifecycle.State.Destroyed : AndroidX.Lifecycle.Lifecycle.State.Created, viewToo: true);
            fragments.Remove(f);
            if (destroy) f.manager = null;
        }

        internal IEnumerable<Fragment> InContainer(int containerId) => fragments.Where(f => f.containerId == containerId && containerId != 0).ToList();

        internal void Record(string name, List<Action> undo) => backStack.Push((name, undo));

        internal void Dispatch(AndroidX.Lifecycle.Lifecycle.State state)
        {
            foreach (var f in fragments.ToList()) MoveTo(f, state);
        }

        /// <summary>Runs the fragment's lifecycle calls up or down to the given state.</summary>
        internal void MoveTo(Fragment f, AndroidX.Lifecycle.Lifecycle.State target, bool viewToo = false)
        {
            var created = AndroidX.Lifecycle.Lifecycle.State.Created;
            var started = AndroidX.Lifecycle.Lifecycle.State.Started;
            var resumed = AndroidX.Lifecycle.Lifecycle.State.Resumed;
            var lc = f.Lifecycle;
            if (target.IsAtLeast(created) && !lc.CurrentState.IsAtLeast(created))
            {
                f.OnAttach(Activity);
                // A dialog fragment added into a container is shown there, not as a dialog.
                if (!f.created) { if (f is DialogFragment d) d.ShowsDialog = f.containerId == 0; f.OnCreate(null); f.created = true; }
                lc.CurrentState = created;
            }
            if (target.IsAtLeast(created) && f.View == null && lc.CurrentState.IsAtLeast(created) && !f.removing)
            {
                var container = f.containerId != 0 ? Container(f.containerId) : null;
                var view = f.OnCreateView(LayoutInflater.From(Activity), container, null);
                f.View = view;
                if (view != null)
                {
                    container?.AddView(view);
                    f.OnViewCreated(view, null);
                    f.OnActivityCreated(null);
                }
                if (f is DialogFragment { ShowsDialog: true } dialog) dialog.ShowDialog();
            }
            if (target.IsAtLeast(started) && !lc.CurrentState.IsAtLeast(started)) { f.OnStart(); lc.CurrentState = started; f.childDispatch(started); }
            if (target.IsAtLeast(resumed) && !lc.CurrentState.IsAtLeast(resumed)) { f.IsResumed = true; f.OnResume(); lc.CurrentState = resumed; f.childDispatch(resumed); }
            if (!target.IsAtLeast(resumed) && lc.CurrentState.IsAtLeast(resumed)) { f.IsResumed = false; f.OnPause(); lc.CurrentState = started; f.childDispatch(started); }
            if (!target.IsAtLeast(started) && lc.CurrentState.IsAtLeast(started)) { f.OnStop(); lc.CurrentState = created; f.childDispatch(created); }
            if ((viewToo || !target.IsAtLeast(created)) && f.View != null)
            {
                f.childDispatch(AndroidX.Lifecycle.Lifecycle.State.Destroyed);
                f.OnDestroyView();
                (f.View.Parent as ViewGroup)?.RemoveView(f.View);
                (f as DialogFragment)?.HideDialog();
                f.View = null;
            }
            if (!target.IsAtLeast(created) && lc.CurrentState.IsAtLeast(created))
            {
                f.OnDestroy();
                f.OnDetach();
                f.created = false;
                lc.CurrentState = AndroidX.Lifecycle.Lifecycle.State.Destroyed;
            }
        }
    }

    public partial class Fragment
    {
        internal void childDispatch(AndroidX.Lifecycle.Lifecycle.State state) => child?.Dispatch(state);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(string op, Fragment f, int container, string tag)> ops = new();
        string backStackName;
        bool addToBackStack;
        internal FragmentTransaction(FragmentManager manager) => this.manager = manager;
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", fragment, containerViewId, null);
        public FragmentTransaction Add(Fragment fragment, string tag) => Op("add", fragment, 0, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", fragment, containerViewId, null);
        public FragmentTransaction Remove(Fragment fragment) => Op("remove", fragment, 0, null);
        public FragmentTransaction AddToBackStack(string name) { addToBackStack = true; backStackName = name; return this; }
        /// <summary>
        /// The animations are ignored in this stub. AndroidX plays them when fragments enter and
        /// exit.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;
        FragmentTransaction Op(string op, Fragment f, int container, string tag) { ops.Add((op, f, container, tag)); return this; }

        /// <summary>Commits run on the main thread after what is queued before them, as on Android.</summary>
        public int Commit() { Android.OS.MainLoop.Post(Run); return 0; }
        public int CommitAllowingStateLoss() => Commit();
        /// <summary>
        /// This stub runs the transaction even when AddToBackStack was called. AndroidX throws
        /// IllegalStateException for that.
        /// </summary>
        public void CommitNow() => Run();
        public void CommitNowAllowingStateLoss() => Run();

        void Run()
        {
            var undo = new List<Action>();
            foreach (var (op, f, container, tag) in ops)
            {
                switch (op)
                {
                    case "add":
                        manager.Add(f, container, tag);
                        undo.Add(() => manager.Remove(f, true));
                        break;
                    case "replace":
                        foreach (var old in manager.InContainer(container))
                        {
                            manager.Remove(old, !addToBackStack);
                            undo.Add(() => manager.Add(old, container, old.Tag));
                        }
                        manager.Add(f, container, tag);
                        undo.Add(() => manager.Remove(f, true));
                        break;
                    case "remove":
                        manager.Remove(f, !addToBackStack);
                        undo.Add(() => manager.Add(f, f.containerId, f.Tag));
                        break;
                    case "hide":
                        f.IsHidden = true;
                        if (f.View != null) f.View.Visibility = ViewStates.Gone;
                        f.OnHiddenChanged(true);
                        undo.Add(() => { f.IsHidden = false; if (f.View != null) f.View.Visibility = ViewStates.Visible; f.OnHiddenChanged(false); });
                        break;
                    case "show":
                        f.IsHidden = false;
                        if (f.View != null) f.View.Visibility = ViewStates.Visible;
                        f.OnHiddenChanged(false);
                        break;
                }
            }
            if (addToBackStack) manager.Record(backStackName, undo);
        }
    }
}
