// Stands in for AndroidX AppCompat, Core, RecyclerView, ConstraintLayout, SwipeRefreshLayout,
// ViewPager2, Core.SplashScreen and ExifInterface: a RecyclerView asks its adapter for a holder
// for each item and binds it; a ViewPager2 shows its adapter's page fragment.
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; } = new ActionBar(null);
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = new ActionBar(toolbar);
            if (toolbar != null) toolbar.NavigationClick += (s, e) => SelectMenuItem(Android.Resource.Id.Home);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly AndroidX.AppCompat.Widget.Toolbar toolbar;
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => this.toolbar = toolbar;
        public bool HomeAsUp { get; private set; }
        public bool Showing { get; private set; } = true;
        string subtitle;
        /// <summary>The subtitle, on the toolbar or else on the window's own action bar.</summary>
        public string Subtitle { get => toolbar != null ? toolbar.Subtitle : subtitle; set { if (toolbar != null) toolbar.Subtitle = value; else subtitle = value; } }
        /// <summary>The window's own action bar (no toolbar set), which the host prints with the title.</summary>
        internal bool OnWindow => toolbar == null;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        /// <summary>
        /// Does nothing in this stub, whereas AppCompat's ActionBar shows or hides the home icon.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHomeEnabled) { }
        public void Hide() { Showing = false; if (toolbar != null) toolbar.Visibility = ViewStates.Gone; }
    }

    public class AppCompatDialogFragment : DialogFragment { }

    public class AlertDialog : Android.App.AlertDialog
    {
        AlertDialog(Context context) : base(context) { }
        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(new AlertDialog(context)) { }
            public AlertDialog Create() => (AlertDialog)dialog;
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        /// <summary>
        /// The resource id is ignored, so no icon is kept, unlike AppCompat's Toolbar, which sets
        /// it as the navigation icon.
        /// </summary>
        public void SetNavigationIcon(int resId) { }
        internal override string ScreenText() => string.IsNullOrEmpty(Subtitle) ? Title : Title + " - " + Subtitle;
        public class NavigationClickEventArgs : EventArgs { }
    }

}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null);
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, null);
    }
}

namespace AndroidX.Core.Content.Res
{
    public static class ResourcesCompat { }
}

namespace AndroidX.Core.Text
{
    public static class HtmlCompat
    {
        public const int FromHtmlModeLegacy = 0;
        public static Android.Text.ISpanned FromHtml(string source, int flags) => Android.Text.Html.FromHtml(source, (Android.Text.FromHtmlOptions)flags);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat { }
}

namespace AndroidX.Core.Graphics
{
    public static class ColorUtils { }
}

namespace AndroidX.Core.View
{
    public interface IMenuProvider : Android.Runtime.IJavaObject
    {
        void OnCreateMenu(IMenu menu, MenuInflater menuInflater);
        bool OnMenuItemSelected(IMenuItem menuItem);
        void OnPrepareMenu(IMenu menu) { }
    }

    public interface IMenuHost : Android.Runtime.IJavaObject { }

    public static class MenuItemCompat { }

}

namespace AndroidX.Core.SplashScreen
{
    public sealed class SplashScreen : Java.Lang.Object
    {
        public interface IKeepOnScreenCondition : Android.Runtime.IJavaObject { bool ShouldKeepOnScreen(); }
        public IKeepOnScreenCondition KeepOnScreenCondition { get; private set; }
        public void SetKeepOnScreenCondition(IKeepOnScreenCondition condition) => KeepOnScreenCondition = condition;
    }

    public static class SplashScreenExtensions
    {
        /// <summary>
        /// Only creates a SplashScreen that stores the condition it is given; nothing here shows a
        /// splash or polls the condition, as the real library does.
        /// </summary>
        public static SplashScreen InstallSplashScreen(this Android.App.Activity activity) => new SplashScreen();
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : Android.Views.ViewGroup
    {
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        Adapter adapter;
        LayoutManager layoutManager;
        readonly List<ViewHolder> holders = new();
        readonly List<ItemDecoration> decorations = new();
        public bool HasFixedSize { get; set; }
        public bool NestedScrollingEnabled { get; set; } = true;
        public void SetAdapter(Adapter value)
        {
            adapter?.recyclers.Remove(this);
            adapter = value;
            value?.recyclers.Add(this);
            Rebind();
        }
        public LayoutManager GetLayoutManager() => layoutManager;
        public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
        /// <summary>
        /// Does nothing in this stub, whereas RecyclerView scrolls to the position.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
        public ViewHolder GetChildViewHolder(Android.Views.View child) => holders.FirstOrDefault(h => h.ItemView == child);
        public int GetChildAdapterPosition(Android.Views.View child) => GetChildViewHolder(child)?.position ?? NoPosition;
        public int GetChildLayoutPosition(Android.Views.View child) => GetChildAdapterPosition(child);
        public const int NoPosition = -1;
        /// <summary>The holder whose item view holds the given view.</summary>
        public ViewHolder FindContainingViewHolder(Android.Views.View view)
        {
            for (var v = view; v != null; v = v.Parent as Android.Views.View)
            {
                if (GetChildViewHolder(v) is { } h) return h;
            }
            return null;
        }
        /// <summary>The holders of the items, in order, as bound.</summary>
        public IReadOnlyList<ViewHolder> Holders => holders;

        /// <summary>A holder for each item of the adapter, each bound to its position.</summary>
        internal void Rebind()
        {
            // Unlike RecyclerView, which creates and binds only the holders that fit on screen and
            // reuses them, this creates and binds a holder for every item.
            foreach (var h in holders) adapter?.OnViewRecycled(h);
            holders.Clear();
            RemoveAllViews();
            if (adapter == null) return;
            for (var i = 0; i < adapter.ItemCount; i++)
            {
                var type = adapter.GetItemViewType(i);
                var holder = adapter.OnCreateViewHolder(this, type);
                holder.itemViewType = type;
                holder.position = i;
                holder.owner = adapter;
                holders.Add(holder);
                if (holder.ItemView.Parent is ViewGroup p) p.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
                adapter.OnBindViewHolder(holder, i);
            }
        }

        internal void RebindItem(int position, Java.Lang.Object payload)
        {
            var holder = holders.FirstOrDefault(h => h.position == position);
            // A changed view type rebuilds every holder here, where RecyclerView replaces only
            // that item's holder.
            if (holder == null || holder.itemViewType != adapter.GetItemViewType(position)) { Rebind(); return; }
            if (payload != null) adapter.OnBindViewHolder(holder, position, new List<Java.Lang.Object> { payload });
            else adapter.OnBindViewHolder(holder, position);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> recyclers = new();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }
            public void NotifyDataSetChanged() => Each(r => r.Rebind());
            public void NotifyItemChanged(int position) => Each(r => r.RebindItem(position, null));
            /// <summary>
            /// Each insert or removal rebuilds all holders in this stub, where RecyclerView updates
            /// only the affected range.
            /// </summary>
            public void NotifyItemInserted(int position) => Each(r => r.Rebind());
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Each(r => r.Rebind());
            public void NotifyItemRemoved(int position) => Each(r => r.Rebind());
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Each(r => r.Rebind());
            void Each(Action<RecyclerView> a) { foreach (var r in recyclers.ToList()) a(r); Changed?.Invoke(); }
            /// <summary>A ViewPager2 showing the adapter's pages.</summary>
            internal Action Changed;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView) => ItemView = itemView;
            public Android.Views.View ItemView { get; }
            internal int position = -1;
            internal int itemViewType;
            internal Adapter owner;
            public int LayoutPosition => position;
            public int BindingAdapterPosition => position;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public virtual IParcelable OnSaveInstanceState() => new Bundle();
            public virtual void OnRestoreInstanceState(IParcelable state) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;
        /// <summary>
        /// Ignores its context and lays out nothing.
        /// </summary>
        public LinearLayoutManager(Context context) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) => SpanCount = spanCount;
        public int SpanCount { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Vertical = 1;
        /// <summary>
        /// The orientation is ignored and no divider is drawn in this stub.
        /// </summary>
        public DividerItemDecoration(Context context, int orientation) { }
        public Android.Graphics.Drawables.Drawable Drawable { get; set; }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : Android.Views.ViewGroup
    {
        public ConstraintLayout(Context context) : base(context) { }
        protected ConstraintLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Refreshing { get; set; }
        /// <summary>
        /// Nothing in this stub raises Refresh, while the real layout raises it on a pull-down
        /// gesture.
        /// </summary>
        public event EventHandler Refresh;
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    public abstract class FragmentStateAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        internal FragmentManager Manager { get; }
        protected FragmentStateAdapter(FragmentActivity fragmentActivity) => Manager = fragmentActivity.SupportFragmentManager;
        public abstract global::AndroidX.Fragment.App.Fragment CreateFragment(int position);
        /// <summary>
        /// Throws here, whereas the real FragmentStateAdapter creates a container holder for each
        /// page; ViewPager2 in this stub hosts the fragment itself.
        /// </summary>
        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => throw new NotSupportedException();
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position) { }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    /// <summary>Shows one page at a time: for a fragment adapter, the page's fragment in itself.</summary>
    public class ViewPager2 : Android.Views.ViewGroup
    {
        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs) { }
        AndroidX.RecyclerView.Widget.RecyclerView.Adapter adapter;
        readonly List<OnPageChangeCallback> callbacks = new();
        readonly Dictionary<int, global::AndroidX.Fragment.App.Fragment> pages = new();
        int current = -1;
        public AndroidX.RecyclerView.Widget.RecyclerView.Adapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= Refresh;
                adapter = value; current = -1; pages.Clear();
                if (value != null) value.Changed += Refresh;
                Refresh();
            }
        }
        /// <summary>After a change of the adapter's items, the first page shows once there is one.</summary>
        void Refresh() { if (current < 0 && adapter?.ItemCount > 0) SetCurrentItem(0, false); }
        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // An out-of-range item is ignored here, whereas the real ViewPager2 clamps it to the
            // first or last page.
            if (adapter == null || item < 0 || item >= adapter.ItemCount || item == current) return;
            current = item;
            if (adapter is AndroidX.ViewPager2.Adapter.FragmentStateAdapter fsa)
            {
                if (Id <= 0) Id = System.Threading.Interlocked.Increment(ref nextId);
                if (!pages.TryGetValue(item, out var f)) pages[item] = f = fsa.CreateFragment(item);
                fsa.Manager.BeginTransaction().Replace(Id, f).CommitNow();
            }
            foreach (var c in callbacks.ToList()) c.OnPageSelected(item);
        }
        static int nextId = 0x00A00000;
        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Add(callback);
        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position) { }
        }
    }
}

namespace AndroidX.ExifInterface.Media
{
    /// <summary>EXIF tags of a JPEG. Reads the orientation tag for real; an image without EXIF is
    /// "undefined" (0), as Android answers.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly Dictionary<string, string> tags = new();
        readonly string path;
        public ExifInterface(string filename) : this(File.ReadAllBytes(filename)) => path = filename;
        public ExifInterface(System.IO.Stream stream) : this(ReadAll(stream)) { }
        ExifInterface(byte[] data)
        {
            var orientation = Android.Media.ExifReader.Orientation(data);
            // Only the orientation tag is read, so GetAttribute gives null for every other tag,
            // unlike the real ExifInterface, which reads them all from the file.
            if (orientation > 0) tags[TagOrientation] = orientation.ToString();
        }
        static byte[] ReadAll(System.IO.Stream s) { var m = new MemoryStream(); s.CopyTo(m); return m.ToArray(); }
        public string GetAttribute(string tag) => tags.TryGetValue(tag, out var v) ? v : null;
        public void SetAttribute(string tag, string value) => tags[tag] = value;
        /// <summary>Tags are kept with the object; nothing is written into the file here.</summary>
        public void SaveAttributes() { }
    }
}
