// Stands in for Xamarin.Google.Android.Material: Snackbar (shown on the host's screen print),
// text fields, buttons, cards, tabs and their mediator, bottom sheets and progress drawables.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;
        readonly TextView text;
        readonly global::Android.Widget.Button action;
        Snackbar(View anchor, string message, int duration)
        {
            var layout = new LinearLayout(anchor.Context);
            text = new TextView(anchor.Context) { Text = message, Id = global::Android.Content.Res.Resources.App.GetIdentifier("snackbar_text", "id", null) };
            action = new global::Android.Widget.Button(anchor.Context) { Visibility = ViewStates.Gone };
            layout.AddView(text);
            layout.AddView(action);
            View = layout;
            Duration = duration;
        }
        public View View { get; }
        public int Duration { get; set; }
        public bool IsShown { get; private set; }
        public string Text => text.Text;
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);
        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            action.Text = text;
            action.Visibility = ViewStates.Visible;
            action.Click += (s, e) => { clickHandler(action); Dismiss(); };
            return this;
        }
        /// <summary>
        /// The colour is ignored and nothing changes, whereas Material's Snackbar sets it as the
        /// text colour of the action button.
        /// </summary>
        public Snackbar SetActionTextColor(global::Android.Graphics.Color color) => this;
        /// <summary>
        /// Duration is not used here: the snackbar stays in Shown until Dismiss is called, while
        /// Material's Snackbar hides itself after its short or long time unless it is indefinite.
        /// </summary>
        public void Show() { IsShown = true; lock (Shown) Shown.Add(this); }
        public void Dismiss() { IsShown = false; lock (Shown) Shown.Remove(this); }
        /// <summary>The snackbars on screen.</summary>
        public static List<Snackbar> Shown { get; } = new();
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public const int EndIconNone = 0;
        public const int EndIconPasswordToggle = 1;
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) => Hint = (attrs as LayoutAttributes)?.Get("hint") is { } h ? Resources.Resolve(h) : null;
        public string Hint { get; set; }
        public string Error { get; set; }
        public int EndIconMode { get; set; }
        internal override string ScreenText() => Error;
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public const int IconGravityTextEnd = 4;
        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MaterialButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        protected MaterialButton(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public global::Android.Graphics.Drawables.Drawable Icon { get; set; }
        public int IconGravity { get; set; }
        public int InsetTop { get; set; }
        public int InsetBottom { get; set; }
    }
}

namespace Google.Android.Material.Card
{
    public class MaterialCardView : FrameLayout
    {
        public MaterialCardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.ImageView
{
    public class ShapeableImageView : global::Android.Widget.ImageView
    {
        public ShapeableImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { }
    }

}

namespace Google.Android.Material.Animation
{
    public static class AnimationUtils { }
}

namespace Google.Android.Material.BottomNavigation
{
    /// <summary>The bottom tab bar: its menu's items, and the selection handed to the listener.</summary>
    public class BottomNavigationView : FrameLayout
    {
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var menu = (attrs as LayoutAttributes)?.Get("menu");
            if (menu != null) new MenuInflater(context).Inflate(Resources.ResolveId(menu), Menu);
        }
        public Menu Menu { get; } = new Menu();
        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);
        public int SelectedItemId { get => selected; set => Select(value); }
        int selected;
        public event EventHandler<Google.Android.Material.Navigation.NavigationBarView.ItemSelectedEventArgs> ItemSelected;
        Google.Android.Material.Navigation.NavigationBarView.IOnItemSelectedListener listener;
        public void SetOnItemSelectedListener(Google.Android.Material.Navigation.NavigationBarView.IOnItemSelectedListener l) => listener = l;
        void Select(int id)
        {
            var item = Menu.FindItem(id);
            if (item == null) return;
            selected = id;
            // The listener's return value is ignored and the item counts as selected anyway; in
            // Material's NavigationBarView, a listener that returns false keeps the item from
            // being selected.
            listener?.OnNavigationItemSelected(item);
            ItemSelected?.Invoke(this, new Google.Android.Material.Navigation.NavigationBarView.ItemSelectedEventArgs(item));
        }
        internal override string ScreenText() => string.Join(" | ", Menu.Items.Where(i => i.IsVisible).Select(i => i.ItemId == selected ? "<" + i.TitleFormatted + ">" : i.TitleFormatted));
    }
}

namespace Google.Android.Material.Navigation
{
    public static class NavigationBarView
    {
        public interface IOnItemSelectedListener : global::Android.Runtime.IJavaObject { bool OnNavigationItemSelected(IMenuItem item); }
        public class ItemSelectedEventArgs : EventArgs { public ItemSelectedEventArgs(IMenuItem item) => Item = item; public IMenuItem Item { get; } }
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : HorizontalScrollView
    {
        readonly List<Tab> tabs = new();
        readonly List<IOnTabSelectedListener> listeners = new();
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int SelectedTabPosition { get; private set; } = -1;
        public Tab NewTab() => new Tab(this);
        public void AddTab(Tab tab) => AddTab(tab, tabs.Count == 0);
        public void AddTab(Tab tab, bool setSelected)
        {
            tab.Position = tabs.Count;
            tabs.Add(tab);
            if (setSelected) SelectTab(tab);
        }
        public void RemoveAllTabs() { tabs.Clear(); SelectedTabPosition = -1; }
        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;
        public void AddOnTabSelectedListener(IOnTabSelectedListener l) => listeners.Add(l);
        public void RemoveOnTabSelectedListener(IOnTabSelectedListener l) => listeners.Remove(l);
        public void SelectTab(Tab tab)
        {
            var old = GetTabAt(SelectedTabPosition);
            if (old == tab) { foreach (var l in listeners.ToList()) l.OnTabReselected(tab); return; }
            SelectedTabPosition = tab?.Position ?? -1;
            if (old != null) foreach (var l in listeners.ToList()) l.OnTabUnselected(old);
            if (tab != null) foreach (var l in listeners.ToList()) l.OnTabSelected(tab);
        }
        internal override string ScreenText() => string.Join(" | ", tabs.Select(t => t.Position == SelectedTabPosition ? "<" + t.Text + ">" : t.Text));

        public class Tab : Java.Lang.Object
        {
            readonly TabLayout parent;
            internal Tab(TabLayout parent) => this.parent = parent;
            public string Text { get; set; }
            public int Position { get; internal set; }
            public string ContentDescription { get; set; }
            public TabView View { get; } = new TabView(null);
            public Tab SetText(string text) { Text = text; return this; }
            public Tab SetContentDescription(string text) { ContentDescription = text; return this; }
            public void Select() => parent.SelectTab(this);
        }

        public class TabView : LinearLayout { public TabView(Context context) : base(context) { } }

        public interface IOnTabSelectedListener : global::Android.Runtime.IJavaObject
        {
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
            void OnTabReselected(Tab tab);
        }
    }

    /// <summary>One tab per page of the pager; choosing a tab turns the page and the reverse.</summary>
    public class TabLayoutMediator : Java.Lang.Object
    {
        readonly TabLayout tabs;
        readonly AndroidX.ViewPager2.Widget.ViewPager2 pager;
        readonly ITabConfigurationStrategy strategy;
        public TabLayoutMediator(TabLayout tabLayout, AndroidX.ViewPager2.Widget.ViewPager2 viewPager, ITabConfigurationStrategy tabConfigurationStrategy)
        {
            tabs = tabLayout;
            pager = viewPager;
            strategy = tabConfigurationStrategy;
        }
        /// <summary>
        /// With no adapter this makes no tabs, where Material's mediator throws. A second Attach
        /// adds another listener and callback instead of throwing. Tabs are not rebuilt when the
        /// adapter's items change later.
        /// </summary>
        public void Attach()
        {
            tabs.RemoveAllTabs();
            for (var i = 0; i < (pager.Adapter?.ItemCount ?? 0); i++)
            {
                var tab = tabs.NewTab();
                strategy.OnConfigureTab(tab, i);
                tabs.AddTab(tab, i == Math.Max(0, pager.CurrentItem));
            }
            tabs.AddOnTabSelectedListener(new Listener(pager));
            pager.RegisterOnPageChangeCallback(new Callback(tabs));
        }
        public interface ITabConfigurationStrategy : global::Android.Runtime.IJavaObject { void OnConfigureTab(TabLayout.Tab tab, int position); }
        sealed class Listener : Java.Lang.Object, TabLayout.IOnTabSelectedListener
        {
            readonly AndroidX.ViewPager2.Widget.ViewPager2 pager;
            internal Listener(AndroidX.ViewPager2.Widget.ViewPager2 pager) => this.pager = pager;
            public void OnTabSelected(TabLayout.Tab tab) => pager.CurrentItem = tab.Position;
            public void OnTabUnselected(TabLayout.Tab tab) { }
            public void OnTabReselected(TabLayout.Tab tab) { }
        }
        sealed class Callback : AndroidX.ViewPager2.Widget.ViewPager2.OnPageChangeCallback
        {
            readonly TabLayout tabs;
            internal Callback(TabLayout tabs) => this.tabs = tabs;
            public override void OnPageSelected(int position) { if (tabs.SelectedTabPosition != position) tabs.GetTabAt(position)?.Select(); }
        }
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialogFragment : AndroidX.AppCompat.App.AppCompatDialogFragment { }

    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        /// <summary>
        /// Each call returns a new behaviour with default values, so settings made on one are lost
        /// at the next From; Material returns the behaviour attached to the view and throws if the
        /// view has none.
        /// </summary>
        public static BottomSheetBehavior From(View view) => new BottomSheetBehavior();
        public int State { get; set; } = StateCollapsed;
        public int PeekHeight { get; set; }
        public bool Hideable { get; set; }
        public bool Draggable { get; set; } = true;
        public bool FitToContents { get; set; } = true;
    }
}

namespace Google.Android.Material.Dialog
{
    public class MaterialAlertDialogBuilder : AndroidX.AppCompat.App.AlertDialog.Builder
    {
        public MaterialAlertDialogBuilder(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    public class CircularProgressIndicatorSpec : Java.Lang.Object
    {
        public CircularProgressIndicatorSpec(Context context, IAttributeSet attrs) { }
        public int IndicatorSize { get; set; }
        public int IndicatorInset { get; set; }
    }

    public class IndeterminateDrawable : global::Android.Graphics.Drawables.Drawable
    {
        /// <summary>
        /// Context and spec are ignored, and the drawable neither draws nor animates;
        /// SetColorFilter and Stop below do nothing, unlike Material's drawable.
        /// </summary>
        public static IndeterminateDrawable CreateCircularDrawable(Context context, CircularProgressIndicatorSpec spec) => new IndeterminateDrawable();
        public void SetColorFilter(global::Android.Graphics.ColorFilter colorFilter) { }
        public void Stop() { }
    }

}
