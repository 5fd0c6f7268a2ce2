// Stands in for Android.Widget of Mono.Android: widgets keep their text, state and listeners;
// a press or a typed text reaches the app's handlers as on a device.
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        protected LinearLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) => Orientation = (attrs as LayoutAttributes)?.Get("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public Orientation Orientation { get; set; }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            new LayoutParams(Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent, LayoutParams.WrapContent);
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Always returns true and scrolls nothing in this stub, unlike Android, where fullScroll
        /// moves the view to its top or bottom edge.
        /// </summary>
        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ViewAnimator : FrameLayout
    {
        public ViewAnimator(Context context, IAttributeSet attrs) : base(context, attrs) { }
        int displayed;
        public int DisplayedChild
        {
            get => displayed;
            // Any value is stored as given in this stub, so an out-of-range index hides every
            // child; Android wraps it instead, to 0 past the end and to the last child below 0.
            set { displayed = value; for (var i = 0; i < ChildCount; i++) GetChildAt(i).Visibility = i == value ? ViewStates.Visible : ViewStates.Gone; }
        }
        public override void AddView(View child, int index) { base.AddView(child, index); DisplayedChild = displayed; }
        public View CurrentView => GetChildAt(displayed);
        public void ShowNext() => DisplayedChild = (displayed + 1) % Math.Max(1, ChildCount);
        public void ShowPrevious() => DisplayedChild = (displayed + ChildCount - 1) % Math.Max(1, ChildCount);
        /// <summary>
        /// Empty in this stub, unlike Android, which loads this animation and plays it when the
        /// displayed child changes.
        /// </summary>
        public void SetInAnimation(Context context, int resourceID) { }
        public void SetOutAnimation(Context context, int resourceID) { }
    }

    public class ViewSwitcher : ViewAnimator
    {
        public ViewSwitcher(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum TextAlignment { Center = 4 }

    public class TextView : View
    {
        string text = "";
        readonly List<ITextWatcher> watchers = new();
        public TextView(Context context) : base(context) { }
        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is LayoutAttributes a)
            {
                text = a.Text(this) ?? "";
                Hint = a.Get("hint") is { } h ? Resources.Resolve(h) : null;
                if (a.Get("inputType") is { } t) InputType = t.Split('|').Select(f => InputTypeFlags[f]).Aggregate((x, y) => x | y);
            }
        }

        /// <summary>The flags of android:inputType by their names in a layout.</summary>
        static readonly Dictionary<string, InputTypes> InputTypeFlags = new()
        {
            ["none"] = InputTypes.Null, ["text"] = InputTypes.ClassText, ["textPassword"] = InputTypes.ClassText | InputTypes.TextVariationPassword,
            ["textVisiblePassword"] = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword, ["textEmailAddress"] = InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
            ["number"] = InputTypes.ClassNumber, ["numberDecimal"] = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
            ["numberSigned"] = InputTypes.ClassNumber | InputTypes.NumberFlagSigned, ["numberPassword"] = InputTypes.ClassNumber | InputTypes.NumberVariationPassword,
            ["phone"] = InputTypes.ClassPhone,
        };

        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? "";
                // Setting the same text notifies no one in this stub, unlike Android, whose
                // setText notifies its watchers on every call; BeforeTextChanged is never raised
                // here either.
                if (before == text) return;
                foreach (var w in watchers.ToList()) w.OnTextChanged(new Java.Lang.String(text), 0, before.Length, text.Length);
                TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(text), 0, before.Length, text.Length));
                foreach (var w in watchers.ToList()) w.AfterTextChanged(new Editable(text));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(text)));
            }
        }
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public int CurrentTextColor { get; private set; }
        public void SetTextColor(Android.Graphics.Color color) => CurrentTextColor = color.ToArgb();
        /// <summary>
        /// Empty in this stub, unlike Android, which applies the style's text size, color and
        /// typeface.
        /// </summary>
        public void SetTextAppearance(int resId) { }
        public TextAlignment TextAlignment { get; set; }
        InputTypes inputType;
        /// <summary>The input type; a password type masks the text (the password transformation), as setInputType does.</summary>
        public InputTypes InputType
        {
            get => inputType;
            set
            {
                inputType = value;
                var password = ((int)value & 0xfff) is 0x81 or 0x12;
                if (password) TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
                else if (TransformationMethod is Android.Text.Method.PasswordTransformationMethod) TransformationMethod = null;
            }
        }
        public void SetRawInputType(InputTypes type) => inputType = type;
        /// <summary>
        /// Empty in this stub, unlike Android, which limits the view to one line.
        /// </summary>
        public void SetSingleLine() { }
        /// <summary>
        /// The argument is ignored in this stub, unlike Android, which shows the text in capitals.
        /// </summary>
        public void SetAllCaps(bool allCaps) { }
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public int MaxLines { get; private set; } = int.MaxValue;
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        /// <summary>
        /// The filters are only stored in this stub; Android runs them over text given to setText,
        /// and here neither set nor typed text passes through them.
        /// </summary>
        public void SetFilters(IInputFilter[] filters) => Filters = filters;
        public IInputFilter[] Filters { get; private set; } = Array.Empty<IInputFilter>();
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;
        IOnEditorActionListener editorListener;
        public void SetOnEditorActionListener(IOnEditorActionListener l) => editorListener = l;

        /// <summary>The keyboard's action key (Done, Next ...), as the user presses it.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction action)
        {
            // With no listener, or one that returns false, nothing more happens in this stub,
            // unlike Android, where an action such as Next moves the focus to the next field.
            if (editorListener?.OnEditorAction(this, action, null) == true) return true;
            var args = new EditorActionEventArgs(false, action, null);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        internal override string ScreenText() => string.IsNullOrEmpty(Text) ? null : Text;

        public interface IOnEditorActionListener : Android.Runtime.IJavaObject
        {
            bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, KeyEvent e);
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
        /// <summary>What the user types: the field takes focus and its text becomes the typed text.</summary>
        public void Type(string typed) { RequestFocus(); Text = typed; }
        internal override string ScreenText() => string.IsNullOrEmpty(base.Text) ? (Hint == null ? "[ ]" : "[" + Hint + "]") : "[" + (TransformationMethod is Android.Text.Method.PasswordTransformationMethod ? new string('*', base.Text.Length) : base.Text) + "]";
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        protected Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        internal override string ScreenText() => string.IsNullOrEmpty(Text) ? null : "(" + Text + ")" + (Enabled ? "" : " disabled");
    }

    public class CompoundButton : Button, ICheckable
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) => isChecked = (attrs as LayoutAttributes)?.Get("checked") == "true";
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public void Toggle() => Checked = !Checked;
        internal override void OnClickBehaviour() => Toggle();
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal override string ScreenText() => (Checked ? "[x] " : "[ ] ") + Text;

        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked; public bool IsChecked { get; } }
    }

    public interface ICheckable : Android.Runtime.IJavaObject { }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        internal override void OnClickBehaviour()
        {
            if (Checked) return;
            // Only a click reaches the group in this stub; setting Checked from code leaves the
            // siblings checked and raises no group event, unlike Android, whose RadioGroup tracks
            // each child's checked change.
            Checked = true;
            (Parent as RadioGroup)?.OnChildChecked(this);
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal void OnChildChecked(RadioButton selected)
        {
            foreach (var r in Children.OfType<RadioButton>().Where(r => r != selected)) r.Checked = false;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(selected.Id));
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(int checkedId) => CheckedId = checkedId; public int CheckedId { get; } }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public Android.Graphics.Bitmap Bitmap { get; private set; }
        public int ImageResource { get; private set; }
        public virtual void SetImageResource(int resId) { ImageResource = resId; Drawable = resId == 0 ? null : Resources.GetDrawable(resId, null); Bitmap = null; }
        public virtual void SetImageBitmap(Android.Graphics.Bitmap bm) { Bitmap = bm; Drawable = bm == null ? null : new Android.Graphics.Drawables.BitmapDrawable(Resources, bm); }
        public virtual void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { Drawable = drawable; Bitmap = (drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap; }
        internal override string ScreenText() => Bitmap?.Texts.Count > 0 ? string.Join(" ", Bitmap.Texts) : null;
        internal override int ContentWidth => Bitmap?.Width ?? 0;
        internal override int ContentHeight => Bitmap?.Height ?? 0;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Progress { get; set; }
        public bool Indeterminate { get; set; }
        /// <summary>
        /// The animate argument is ignored in this stub, unlike Android, which can animate the bar
        /// to the new value.
        /// </summary>
        public void SetProgress(int progress, bool animate) => Progress = progress;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public IOnItemSelectedListener OnItemSelectedListener { get; set; }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public int SelectedItemPosition { get; protected set; } = -1;
        internal void RaiseSelected(int position, View view)
        {
            SelectedItemPosition = position;
            // The position is passed as the id in this stub, unlike Android, which passes the
            // adapter's item id.
            OnItemSelectedListener?.OnItemSelected(this, view, position, position);
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, position));
        }

        public interface IOnItemSelectedListener : Android.Runtime.IJavaObject
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }
        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AdapterView<T> : AdapterView where T : IAdapter
    {
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        T adapter;
        public virtual T Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                RemoveAllViews();
                if (value == null) return;
                // Every item view is built at once and kept as a child in this stub, unlike
                // Android, whose adapter views build views only as layout needs them.
                for (var i = 0; i < value.Count; i++) AddView(value.GetView(i, null, this));
                // A spinner selects its first item and reports it after the layout pass, so to a
                // listener attached after the adapter.
                if (value.Count > 0 && this is Spinner) { SelectedItemPosition = 0; Post(() => { if (ReferenceEquals(adapter, value) && SelectedItemPosition == 0) RaiseSelected(0, GetChildAt(0)); }); }
            }
        }
        /// <summary>
        /// The listeners are told at once and the position is not checked in this stub, unlike
        /// Android, which reports a new selection after a layout pass.
        /// </summary>
        public void SetSelection(int position) { if (position != SelectedItemPosition) RaiseSelected(position, GetChildAt(position)); }
        internal override string ScreenText() => null;
    }

    public class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        public AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position]?.ToString();
    }

    public class ArrayAdapter : BaseAdapter
    {
        protected readonly List<object> items = new();
        readonly Context context;
        public ArrayAdapter(Context context, int textViewResourceId) => this.context = context;
        public ArrayAdapter(Context context, int textViewResourceId, System.Collections.IEnumerable objects) : this(context, textViewResourceId) { foreach (var o in objects) items.Add(o); }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => items[position] as Java.Lang.Object ?? new Java.Lang.String(items[position]?.ToString());
        /// <summary>
        /// The resource id and convertView are ignored in this stub, unlike Android, which inflates
        /// the layout given to the constructor for each item.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { Text = items[position]?.ToString() };
        /// <summary>
        /// Empty in this stub, unlike Android, which uses this layout for the spinner's drop-down
        /// items.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
        /// <summary>
        /// No change is reported in this stub, unlike Android, which notifies its observers, so a
        /// view that already holds this adapter keeps its old children.
        /// </summary>
        public void AddAll(System.Collections.ICollection collection) { foreach (var i in collection) items.Add(i); }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects) { }
        public new T GetItem(int position) => (T)items[position];
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        IOnQueryTextListener listener;
        public string Query { get; private set; } = "";
        public string QueryHint { get; set; }
        public void SetQueryHint(string hint) => QueryHint = hint;
        public void SetOnQueryTextListener(IOnQueryTextListener l) => listener = l;
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            listener?.OnQueryTextChange(Query);
            if (submit) listener?.OnQueryTextSubmit(Query);
        }
        internal override string ScreenText() => "[" + (Query.Length > 0 ? Query : QueryHint) + "]";
        public interface IOnQueryTextListener : Android.Runtime.IJavaObject
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }
    }

    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(View contentView, int width, int height) : this(contentView, width, height, false) { }
        public PopupWindow(View contentView, int width, int height, bool focusable) { ContentView = contentView; Width = width; Height = height; Focusable = focusable; }
        public View ContentView { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Focusable { get; set; }
        public bool OutsideTouchable { get; set; }
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent;
        /// <summary>
        /// The parent, gravity and offsets are ignored in this stub, unlike Android, which places
        /// the popup by them.
        /// </summary>
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) { IsShowing = true; Shown.Add(this); }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Shown.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>The popups on screen, for the host's print.</summary>
        public static List<PopupWindow> Shown { get; } = new();
    }

}

namespace Android.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        /// <summary>
        /// Empty in this stub, unlike Android, which sets the title's text color.
        /// </summary>
        public void SetTitleTextColor(Android.Graphics.Color color) { }
        internal override string ScreenText() => Title;
    }
}
