/*
 * Builds the live-reading settings screen as a flat RecyclerView list and routes taps and edits to
 * LiveReadingSettingsPresenter, which calls back through the ILiveReadingSettingsView methods. The
 * presenter hands over grouped sections in OnRefreshView, which flattens them into header and item
 * rows for the adapter. A row tap comes back through OnClick, where the row's group type picks the
 * velocity, acceleration or temperature screen to open. The same file defines the
 * temperature-threshold list: TempSettingsAdapter chooses a holder per row kind, and each digit
 * row reports text edits tagged with its own row kind. LiveReadingTitleRow is the section-header
 * holder shared with the velocity list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.LiveReading
{
    public class LiveReadingSettingsFragment : BaseFragment, ILiveReadingSettingsView
    {
        /// <summary>
        /// Created at the end of OnCreateView; the adapter callbacks read this field when they
        /// fire, not when they are built, so they reach the instance made there.
        /// </summary>
        private LiveReadingSettingsPresenter presenter;
        private RecyclerView recyclerView;
        private LiveReadingSettingsAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.liveReading_settingsView, container, false);
            Title = LiveReadingSettingsPresenter.Title.Translate();
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.liveReadingSettings_list);
            // The reset and machine-id lambdas read the presenter field only when invoked, which
            // is why the adapter can be built before the presenter exists. The machine-id lambda
            // is async, and its task is not handed back to whoever invokes it.
            adapter = new LiveReadingSettingsAdapter(this, () => presenter.ResetTapped(), async machineId => await presenter.SetMachineId(machineId));
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(container.Context));
            var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical)
            {
                Drawable = Context.GetDrawable(Resource.Drawable.notification_divider)
            };
            recyclerView.AddItemDecoration(dividerItemDecoration);
            presenter = new LiveReadingSettingsPresenter(this);
            return view;
        }

        /// <summary>
        /// Reloads the list from the presenter each time the fragment returns to the foreground,
        /// not only on first creation. Because this override is async void, the lifecycle call
        /// returns before InitView completes.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            await presenter.InitView();
        }

        public override void OnPause()
        {
            base.OnPause();
            recyclerView.RequestFocus();
        }

        public override void OnClick(View v)
        {
            // If the list is null, position stays null and the tap is ignored. A view without a
            // valid layout position gives -1 instead, and that tap is ignored as well.
            var position = recyclerView?.GetChildLayoutPosition(v);
            if (position == null || position < 0)
            {
                return;
            }

            var pos = (int)position;
            // The layout position indexes Items directly because OnRefreshView produces exactly
            // one row per adapter position, section headers included.
            var item = adapter.Items[pos];
            // Only these three group types open a screen; a tap on a row whose group type matches
            // none of the cases does nothing.
            switch (item.GroupType)
            {
                case LiveGroupTypes.Velocity:
                    presenter.OpenVelocitySettings();
                    break;
                case LiveGroupTypes.Acceleration:
                    presenter.OpenGeSettings();
                    break;
                case LiveGroupTypes.Temperature:
                    presenter.OpenTempSettings();
                    break;
            }
        }

        /// <summary>
        /// Flattens the presenter's sections into adapter rows. Each section yields a header row
        /// with its translated name in upper case, followed by one row per sub-item. For example,
        /// sections holding 2 and 1 items give 5 rows: header, item, item, header, item. The whole
        /// list is replaced and the adapter is notified once, with no per-row change events.
        /// </summary>
        public void OnRefreshView(List<LiveSectionItem> items)
        {
            var rows = new List<LiveReadingSettingsRowItem>();

            foreach (var item in items)
            {
                rows.Add(new LiveReadingSettingsRowItem
                {
                    Title = item.SectionName.Translate().ToUpperInvariant(),
                    RowType = LiveReadingSettingsRowTypes.Section
                });

                foreach (var subItem in item.Items)
                {
                    // A sub-item without text gets a null title through the null-conditional call,
                    // whereas a section name is translated with no null check.
                    var row = new LiveReadingSettingsRowItem
                    {
                        Value = subItem.Value,
                        Title = subItem.Text?.Translate(),
                        GroupType = subItem.GroupType
                    };

                    // Sub-item kinds map one-to-one onto row kinds; a kind outside these four
                    // leaves RowType at the enum's default value. Only threshold rows copy an
                    // image resource.
                    switch (subItem.ItemType)
                    {
                        case LiveItemTypes.MachineId:
                            row.RowType = LiveReadingSettingsRowTypes.MachineId;
                            break;
                        case LiveItemTypes.SubGroupTitle:
                            row.RowType = LiveReadingSettingsRowTypes.Accessory;
                            break;
                        case LiveItemTypes.Threshold:
                            row.RowType = LiveReadingSettingsRowTypes.Threshold;
                            row.ImageResource = subItem.ImageResource;
                            break;
                        case LiveItemTypes.Reset:
                            row.RowType = LiveReadingSettingsRowTypes.Reset;
                            break;
                    }
                    rows.Add(row);
                }
            }
            adapter.Items = rows;
            adapter.NotifyDataSetChanged();
        }

        public void OnOpenVelocitySettings()
        {
            NavigationService.NavigateTo(new VelocitySettingsFragment(), false);
        }

        public void OnOpenGeSettings()
        {
            NavigationService.NavigateTo(new GeSettingsFragment(), false);
        }

        public void OnOpenTempSettings()
        {
            NavigationService.NavigateTo(new TempSettingsFragment(), false);
        }

        public void OnPromptResetMachine(XString title, XString message, XString positive, XString negative, Action performDeleteAction)
        {
            // The positive button runs the presenter's action through a null-conditional call, so
            // a missing action does nothing. The null last argument gives the negative button no
            // callback.
            Context.ShowPromptDialogPositiveNegative(title, message, positive, negative, () => performDeleteAction?.Invoke(), null);
        }
    }

    /// <summary>
    /// Row model for the temperature list: Section rows use only Title, while Danger and Alert rows
    /// use only Value and ImageResource.
    /// </summary>
    public class TempSettingRowItem
    {
        public TempSettingTypes RowType { get; set; }
        public string Title { get; set; }
        public double Value { get; set; }
        public string ImageResource { get; set; }
    }

    /// <summary>
    /// Section-header holder used by both the temperature and velocity adapters.
    /// </summary>
    public class LiveReadingTitleRow : RecyclerView.ViewHolder
    {
        public TextView Title { get; set; }

        public LiveReadingTitleRow(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.liveReadingTitleRow_title);
        }
    }

    /// <summary>
    /// Holder for a Danger or Alert temperature row. Its row kind is fixed at creation;
    /// RecyclerView reuses a holder only for the same view type, so ItemType keeps matching every
    /// row bound to it.
    /// </summary>
    public class TempSettingsRow : RecyclerView.ViewHolder
    {
        private readonly Action<string, TempSettingTypes> changedAction;

        public TempSettingTypes ItemType { get; }
        public EditText Input { get; }
        public ImageView StatusImageView { get; }

        public TempSettingsRow(View itemView, Action<string, TempSettingTypes> changedAction, TempSettingTypes itemType) : base(itemView)
        {
            this.changedAction = changedAction;
            ItemType = itemType;
            Input = itemView.FindViewById<EditText>(Resource.Id.tempSettingsDigitRow_input);
            // Sets the keyboard to the number input class.
            Input.InputType = Android.Text.InputTypes.ClassNumber;
            // Subscribed once per holder. Every text change is reported, including the one made
            // when the adapter writes Input.Text during binding.
            Input.TextChanged += InputOnTextChanged;
            StatusImageView = itemView.FindViewById<ImageView>(Resource.Id.tempSettingsDigitRow_imageView);
        }

        private void InputOnTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Sends the current text together with the row kind, so the receiver can tell whether
            // the Danger or the Alert value changed.
            changedAction?.Invoke(Input.Text, ItemType);
        }
    }

    /// <summary>
    /// A row's view type is its TempSettingTypes value, so GetItemViewType and OnCreateViewHolder
    /// must agree on that enum.
    /// </summary>
    public class TempSettingsAdapter : RecyclerView.Adapter
    {
        private readonly Action<string, TempSettingTypes> changedAction;

        public List<TempSettingRowItem> Items { get; set; }

        public TempSettingsAdapter(Action<string, TempSettingTypes> changedAction)
        {
            this.changedAction = changedAction;
        }

        /// <summary>
        /// A list that has not been set yet counts as empty, so the RecyclerView can lay out before
        /// the first OnRefreshView.
        /// </summary>
        public override int ItemCount => Items?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            // The holder's type, not the row's RowType, decides what gets bound; a holder of any
            // other type gets nothing set.
            switch (holder)
            {
                case LiveReadingTitleRow titleRow:
                    titleRow.Title.Text = item.Title;
                    break;
                case TempSettingsRow tempRow:
                    // Invariant culture keeps the decimal separator independent of the device
                    // locale, so 12.5 shows as 12.5 and not as 12,5. Setting Text raises the
                    // holder's TextChanged handler, so the change callback also receives the value
                    // being bound.
                    tempRow.Input.Text = item.Value.ToString(CultureInfo.InvariantCulture);
                    // Gives each row a fixed description built from its kind, for example
                    // TemperatureSettings.row_Danger.
                    tempRow.Input.ContentDescription = $"TemperatureSettings.row_{tempRow.ItemType}";
                    LiveReadingUtils.ImageFromResource(tempRow.StatusImageView, item.ImageResource);
                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Casts back the value GetItemViewType produced. Danger and Alert share one digit-row
            // layout and differ only in the ItemType the holder keeps.
            var itemType = (TempSettingTypes)viewType;
            switch (itemType)
            {
                case TempSettingTypes.Danger:
                case TempSettingTypes.Alert:
                    return new TempSettingsRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.liveReadingTempSettings_digitRow, parent, false), changedAction, itemType);
                case TempSettingTypes.Section:
                    return new LiveReadingTitleRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.liveReading_titleRow, parent, false));
            }
            return null;
        }

        public override int GetItemViewType(int position)
        {
            return (int)Items[position].RowType;
        }
    }
}
