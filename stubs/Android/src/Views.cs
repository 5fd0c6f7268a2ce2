// Stands in for Android.Views of Mono.Android: a View tree that keeps what it is given, finds views
// by id, runs click/focus listeners and, once in a window, layout listeners (sizes: fixed,
// the parent's for match_parent, the content's else), and a LayoutInflater that reads the app's
// layout XML and creates the views it names (framework, AndroidX/Material and the app's own classes).
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    [Flags]
    public enum SoftInput { AdjustResize = 16, AdjustNothing = 48 }

    [Flags]
    public enum SystemUiFlags { LightStatusBar = 0x2000 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public enum Keycode { Back = 4 }

    public partial class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;
        public View(Context context, IAttributeSet attrs) : this(context) => ApplyAttributes(attrs);
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public Context Context { get; private set; }
        public virtual int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public virtual bool Selected { get; set; }
        public float Alpha { get; set; } = 1;
        public float Elevation { get; set; }
        public float Rotation { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right => Left + Width;
        public int Bottom => Top + Height;
        // The size a layout gives: a fixed size, the parent's for match_parent (the window's for the
        // content frame), else what the view's content needs.
        public virtual int Width => Size(LayoutParameters?.Width, parent?.Width, Android.Content.Res.Resources.App.DisplayMetrics.WidthPixels, ContentWidth);
        public virtual int Height => Size(LayoutParameters?.Height, parent?.Height, Android.Content.Res.Resources.App.DisplayMetrics.HeightPixels, ContentHeight);
        /// <summary>
        /// Sizes are computed on each read, with no measure pass. A positive size wins, and a view
        /// set as an activity's content takes the window's size. Otherwise match_parent takes the
        /// parent's size (0 with no parent), and anything else takes ContentWidth or ContentHeight.
        /// Padding and margins never count. For example, a width of -1 under a 1080-wide parent
        /// gives 1080.
        /// </summary>
        int Size(int? given, int? parentSize, int window, int content) =>
            given > 0 ? given.Value : activity != null ? window : given == ViewGroup.LayoutParams.MatchParent ? parentSize ?? 0 : content;
        internal virtual int ContentWidth => 0;
        internal virtual int ContentHeight => 0;
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int MinimumHeight { get; private set; }
        public int MinimumWidth { get; private set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent => parent;
        internal ViewGroup parent;
        public bool IsFocused { get; private set; }
        public bool HasFocus => IsFocused;
        public bool IsAttachedToWindow => activity != null || (parent?.IsAttachedToWindow ?? false);
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public virtual Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.App;
        /// <summary>
        /// Each read gives a new Handler, even for a view in no window, where Android gives null.
        /// </summary>
        public Handler Handler => new Handler();
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public bool KeepScreenOn { get; set; }
        public OverScrollMode OverScrollMode { get; set; }
        public Android.Views.InputMethods.IBinder WindowToken => activity == null && parent == null ? null : WindowTokenImpl.Instance;
        /// <summary>
        /// Ids start above 0x00100000 and never wrap, unlike Android, which starts at 1 and wraps
        /// back before 0x01000000.
        /// </summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextGeneratedId);
        static int nextGeneratedId = 0x00100000;
        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
        public void SetX(float x) => TranslationX = x - Left;
        public void SetY(float y) => TranslationY = y - Top;
        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect) { var m = Android.Content.Res.Resources.App.DisplayMetrics; outRect.Right = m.WidthPixels; outRect.Bottom = m.HeightPixels; }
        public void JumpDrawablesToCurrentState() { }

        Android.App.Activity activity;
        internal void AttachToActivity(Android.App.Activity a) => activity = a;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        IOnClickListener clickListener;
        IOnTouchListener touchListener;
        readonly List<IOnLayoutChangeListener> layoutListeners = new();

        public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }
        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
        IOnLongClickListener longClickListener;
        /// <summary>The listener hears the view's next layout, once it is in a window.</summary>
        public void AddOnLayoutChangeListener(IOnLayoutChangeListener l)
        {
            layoutListeners.Add(l);
            // The listener is called once, after the post, with old bounds all 0, not on every
            // layout as in Android.
            Post(() => { if (IsAttachedToWindow && layoutListeners.Contains(l)) l.OnLayoutChange(this, Left, Top, Right, Bottom, 0, 0, 0, 0); });
        }
        public void RemoveOnLayoutChangeListener(IOnLayoutChangeListener l) => layoutListeners.Remove(l);

        /// <summary>A tap: the click listener and the Click event, as a user's press gives them.</summary>
        public virtual bool PerformClick()
        {
            // A disabled view runs no listener here; Android's performClick calls the listener
            // whatever the enabled state.
            if (!Enabled) return false;
            OnClickBehaviour();
            var handled = clickListener != null || Click != null;
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        /// <summary>What a widget itself does on a tap (a checkbox toggles) before the listeners run.</summary>
        internal virtual void OnClickBehaviour() { }

        public bool PerformLongClick()
        {
            var handled = longClickListener?.OnLongClick(this) ?? false;
            LongClick?.Invoke(this, new LongClickEventArgs(true));
            return handled;
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// Focus always succeeds and no other view loses focus, unlike Android, where one view
        /// holds focus and a non-focusable view refuses it.
        /// </summary>
        public virtual bool RequestFocus() { SetFocus(true); return true; }
        public virtual void ClearFocus() => SetFocus(false);
        void SetFocus(bool focused)
        {
            if (IsFocused == focused) return;
            IsFocused = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true, focused));
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);
        public View FindViewById(int id) => FindViewTraversal(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public bool Post(Action action) => Handler.Post(action);
        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => Handler.PostDelayed(action, delayMillis);
        public virtual void Invalidate() { }
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
        public virtual void SetBackgroundColor(Android.Graphics.Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid, null);
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }
        protected virtual void OnDetachedFromWindow() { }
        public virtual bool DispatchKeyEventPreIme(KeyEvent e) => false;
        internal void Detached() => OnDetachedFromWindow();

        /// <summary>The text this view shows, for the host's print of the screen.</summary>
        internal virtual string ScreenText() => null;

        /// <summary>Attributes a layout gives every view: id, visibility, enabled, size.</summary>
        void ApplyAttributes(IAttributeSet attrs)
        {
            // Only id, visibility, enabled, tag and layout_width/height are read, and the view
            // builds its own MarginLayoutParams, where Android's inflater asks the parent for
            // them.
            if (attrs is not LayoutAttributes a) return;
            var id = a.Get("id");
            if (id != null) Id = Resources.ResolveId(id);
            Visibility = a.Get("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            if (a.Get("enabled") == "false") Enabled = false;
            var tag = a.Get("tag");
            if (tag != null) Tag = new Java.Lang.String(Resources.Resolve(tag));
            LayoutParameters = new ViewGroup.MarginLayoutParams(a.Size("layout_width"), a.Size("layout_height"));
        }

        public interface IOnClickListener : Android.Runtime.IJavaObject { void OnClick(View v); }
        public interface IOnLongClickListener : Android.Runtime.IJavaObject { bool OnLongClick(View v); }
        public interface IOnTouchListener : Android.Runtime.IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public interface IOnLayoutChangeListener : Android.Runtime.IJavaObject
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) => Handled = handled; public bool Handled { get; set; } }
        public class TouchEventArgs : EventArgs { }
        public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool handled, bool hasFocus) { Handled = handled; HasFocus = hasFocus; } public bool Handled { get; set; } public bool HasFocus { get; } }
    }

    public enum StatusBarVisibility { }

    public enum OverScrollMode { Never = 2 }

    sealed class WindowTokenImpl : Java.Lang.Object, Android.Views.InputMethods.IBinder { internal static readonly WindowTokenImpl Instance = new(); }

    public interface IViewParent : Android.Runtime.IJavaObject { }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        Android.Animation.Animator.IAnimatorListener listener;
        internal ViewPropertyAnimator(View view) => this.view = view;
        /// <summary>
        /// The alpha is set at once; the duration is ignored and the listener is kept but never
        /// called.
        /// </summary>
        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener l) { listener = l; return this; }
    }

    public partial class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public IReadOnlyList<View> Children => children;
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child.parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.parent = this;
            child.LayoutParameters ??= GenerateDefaultLayoutParams();
            // An index past the end appends, where Android throws IndexOutOfBoundsException.
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }
        /// <summary>The parameters a child added without any gets, as the layout's own kind.</summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new(LayoutParams.WrapContent, LayoutParams.WrapContent);
        /// <summary>
        /// Only the removed child is told it left the window, not its descendants, and even if it
        /// was never in one.
        /// </summary>
        public virtual void RemoveView(View child) { if (children.Remove(child)) { child.parent = null; child.Detached(); } }
        public virtual void RemoveAllViews() { foreach (var c in children.ToList()) RemoveView(c); }
        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in children.ToList())
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int BottomMargin { get; set; }
            public int MarginStart { get; set; }
            public int MarginEnd { get; set; }
        }
    }

    public enum FocusSearchDirection { Down = 130 }

    public class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> listeners = new();
        public event EventHandler GlobalLayout;
        /// <summary>
        /// The listener hears one layout, after a post; the GlobalLayout event is never raised.
        /// </summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener l) { listeners.Add(l); new Handler().Post(l.OnGlobalLayout); }
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener l) => listeners.Remove(l);
        public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject { void OnGlobalLayout(); }
    }

    public class Window : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; private set; }
        public View DecorView { get; } = new FrameLayoutRoot();
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public void SetStatusBarColor(Android.Graphics.Color color) { }
        public void SetDecorFitsSystemWindows(bool decorFitsSystemWindows) { }
        class FrameLayoutRoot : ViewGroup { public FrameLayoutRoot() : base(null) { } }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
        WindowMetrics CurrentWindowMetrics { get; }
    }

    class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
        public WindowMetrics CurrentWindowMetrics { get; } = new WindowMetrics();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            // DensityDpi is not copied, unlike Android, which fills every metric.
            var m = Android.Content.Res.Resources.App.DisplayMetrics;
            outMetrics.WidthPixels = m.WidthPixels;
            outMetrics.HeightPixels = m.HeightPixels;
            outMetrics.Density = m.Density;
        }
    }

    public class WindowMetrics : Java.Lang.Object
    {
        public Android.Graphics.Rect Bounds
        {
            get
            {
                var m = Android.Content.Res.Resources.App.DisplayMetrics;
                return new Android.Graphics.Rect(0, 0, m.WidthPixels, m.HeightPixels);
            }
        }
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }
        public float GetX() => RawX;
        public float GetY() => RawY;
    }

    public class KeyEvent : Java.Lang.Object
    {
        public Keycode KeyCode { get; }
    }

    /// <summary>An attribute set read from a layout element: name (without its namespace) to value.</summary>
    public sealed class LayoutAttributes : Java.Lang.Object, IAttributeSet
    {
        readonly Dictionary<string, string> values;
        internal LayoutAttributes(XElement e) => values = e.Attributes().GroupBy(a => a.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value);
        public string Get(string name) => values.TryGetValue(name, out var v) ? v : null;
        public string Text(View view) => Get("text") is { } t ? view.Resources.Resolve(t) : null;
        internal int Size(string name) => Get(name) switch
        {
            null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            var v => (int)Android.Content.Res.Resources.App.ParseDimension(Android.Content.Res.Resources.App.Resolve(v))
        };
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) => this.context = context;
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var resources = context?.Resources ?? Android.Content.Res.Resources.App;
            var path = resources.FilePath(resource) ?? throw new Android.Content.Res.Resources.NotFoundException($"Layout #0x{resource:x}");
            var xml = XDocument.Load(path).Root!;
            View view;
            if (xml.Name.LocalName == "merge")
            {
                // With a merge layout, a null root gives NullReferenceException rather than
                // Android's InflateException, and attachToRoot is ignored.
                foreach (var child in xml.Elements()) root.AddView(Create(child));
                return root;
            }
            view = Create(xml);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Create(XElement e)
        {
            var name = e.Name.LocalName;
            if (name == "include")
            {
                // The include's own layout_width/height and visibility are not applied to the
                // included view, unlike Android.
                var layout = Android.Content.Res.Resources.App.ResolveId((string)e.Attributes().First(a => a.Name.LocalName == "layout"));
                var included = Inflate(layout, null, false);
                var id = e.Attributes().FirstOrDefault(a => a.Name.LocalName == "id");
                if (id != null) included.Id = included.Resources.ResolveId(id.Value);
                return included;
            }
            if (name == "view") name = (string)e.Attribute("class");
            var type = ViewTypes.Find(name) ?? throw new InflateException($"Binary XML file: Error inflating class {name}");
            var attrs = new LayoutAttributes(e);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is { } c
                ? c.Invoke(new object[] { context, attrs })
                : Activator.CreateInstance(type, context));
            if (view is ViewGroup group)
            {
                foreach (var child in e.Elements()) group.AddView(Create(child));
            }
            return view;
        }
    }

    public class InflateException : Java.Lang.Exception
    {
        public InflateException(string message) : base(message) { }
    }

    /// <summary>Finds the class a layout element names: framework names (TextView), Java names of
    /// AndroidX/Material/library classes, and the app's managed class names.</summary>
    static class ViewTypes
    {
        /// <summary>
        /// Names match ignoring case, unlike Android's class lookup.
        /// </summary>
        static readonly Dictionary<string, System.Type> byName = new(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<Assembly> read = new();

        internal static System.Type Find(string name)
        {
            // The classes of the assemblies loaded so far, also of those loaded since the last lookup.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(read.Add))
            {
                System.Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types.Where(t => typeof(View).IsAssignableFrom(t) && t.FullName != null))
                {
                    byName.TryAdd(t.FullName.Replace('+', '.'), t);
                }
            }
            foreach (var candidate in new[] { name, "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name,
                         name.StartsWith("com.") ? name[4..] : name })
            {
                if (byName.TryGetValue(candidate, out var t)) return t;
            }
            return null;
        }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetContentDescription(string contentDescription);
        Android.Graphics.Drawables.Drawable Icon { get; }
    }

    /// <summary>A menu that keeps its items in order.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> items = new();
        public IReadOnlyList<MenuItem> Items => items;
        /// <summary>
        /// groupId and order are ignored and items keep the order they were added in; Android sorts
        /// them by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem(itemId, title); items.Add(i); return i; }
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public void Clear() => items.Clear();
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, string title) { ItemId = itemId; TitleFormatted = title; }
        public int ItemId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public Android.Graphics.Drawables.Drawable Icon { get; private set; }
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = Android.Content.Res.Resources.App.GetDrawable(iconRes, null); return this; }
        public IMenuItem SetContentDescription(string contentDescription) { ContentDescription = contentDescription; return this; }
        public string ContentDescription { get; private set; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) => this.context = context;

        /// <summary>Adds the menu resource's items, with their ids and titles.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            var res = Android.Content.Res.Resources.App;
            // Items of sub-menus join the same flat list, and icons and other attributes are
            // ignored.
            foreach (var item in XDocument.Load(res.FilePath(menuRes)).Descendants().Where(x => x.Name.LocalName == "item"))
            {
                var a = new LayoutAttributes(item);
                var mi = menu.Add(0, res.ResolveId(a.Get("id")), 0, a.Get("title") is { } t ? res.Resolve(t) : null);
                if (a.Get("visible") == "false") mi.SetVisible(false);
            }
        }
    }

}
