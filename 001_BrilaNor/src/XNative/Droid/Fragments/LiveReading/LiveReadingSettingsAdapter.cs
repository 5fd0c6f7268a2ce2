/*
 * Feeds the live-reading settings list in a RecyclerView. Each LiveReadingSettingsRowItem's
 * RowType, cast to int, is its view type. OnCreateViewHolder maps that type to one holder class
 * and row layout, and OnBindViewHolder fills each holder according to its class. The constructor
 * takes three callbacks: a click listener shared by accessory rows, a reset action fired by the
 * reset button, and a machine-id action that each MachineIdRow calls when its input loses focus.
 */
namespace BrilaNor.XNative.Droid.Fragments.LiveReading;

using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

/// <summary>
/// Which fields a row uses depends on RowType: section and accessory rows use Title, the machine-id
/// row uses Value, threshold rows use Title, Value and ImageResource, and reset rows use none. The
/// adapter never reads GroupType.
/// </summary>
public class LiveReadingSettingsRowItem
{
    public LiveGroupTypes GroupType { get; set; }
    public LiveReadingSettingsRowTypes RowType { get; set; }
    public string Title { get; set; }
    public string Value { get; set; }
    public string ImageResource { get; set; }
}

public class MachineIdRow : RecyclerView.ViewHolder
{
    /// <summary>
    /// Given once when the holder is created and kept when the holder is recycled for another
    /// position.
    /// </summary>
    private Action<string> updateAction { get; }
    
    public EditText Input { get; }
    
    public MachineIdRow(View itemView, Action<string> updateAction) : base(itemView)
    {
        this.updateAction = updateAction;
        
        Input = itemView.FindViewById<EditText>(Resource.Id.input);
        Input.Hint = TK.LiveReading.MachineId.Translate();
        // Subscribed only in the constructor, so recycling and rebinding never stack handlers.
        Input.FocusChange += InputOnFocusChange;
    }

    private void InputOnFocusChange(object sender, View.FocusChangeEventArgs e)
    {
        // The text is reported only when focus leaves the field, not on each keystroke; a null
        // action is skipped.
        if (!e.HasFocus) updateAction?.Invoke(Input.Text);
    }
}

public class AccessoryRow : RecyclerView.ViewHolder
{
    public TextView Title { get; }

    public AccessoryRow(View itemView) : base(itemView)
    {
        Title = itemView.FindViewById<TextView>(Resource.Id.accessory_title);
    }
}

public class ThresholdRow : RecyclerView.ViewHolder
{
    /// <summary>
    /// Threshold bindings null-check these views, so a row layout without one of them still binds.
    /// </summary>
    public ImageView ThresholdImageView { get; set; }
    public TextView Title { get; }
    public TextView Value { get; }

    public ThresholdRow(View itemView) : base(itemView)
    {
        ThresholdImageView = itemView.FindViewById<ImageView>(Resource.Id.image);
        Title = itemView.FindViewById<TextView>(Resource.Id.title);
        Value = itemView.FindViewById<TextView>(Resource.Id.value);
    }
}

public class ResetRow : RecyclerView.ViewHolder
{
    public Button ResetButton { get; }

    public ResetRow(View itemView) : base(itemView)
    {
        ResetButton = itemView.FindViewById<Button>(Resource.Id.button_reset_settings);
    }
}

public class LiveReadingSettingsAdapter : RecyclerView.Adapter
{
    private readonly Android.Views.View.IOnClickListener clickListener;
    private readonly Action resetSettingsAction;
    private readonly Action<string> updateMachineIdAction;

    /// <summary>
    /// When this list is replaced, the adapter must be notified, as RecyclerView requires, before
    /// the new rows appear.
    /// </summary>
    public List<LiveReadingSettingsRowItem> Items { get; set; }

    public LiveReadingSettingsAdapter(Android.Views.View.IOnClickListener onClickListener, Action resetSettingsAction, Action<string> updateMachineIdAction)
    {
        clickListener = onClickListener;
        this.updateMachineIdAction = updateMachineIdAction;
        this.resetSettingsAction = resetSettingsAction;
    }

    /// <summary>
    /// A null list reports zero rows, so binding and view-type lookups never index into it.
    /// </summary>
    public override int ItemCount => Items?.Count ?? 0;

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        // RecyclerView passes positions from 0 to ItemCount minus one.
        var item = Items[position];

        if (holder is LiveReadingTitleRow sectionRow)
        {
            sectionRow.Title.Text = item.Title;
        }
        else if (holder is MachineIdRow machineIdRow)
        {
            machineIdRow.Input.Text = item.Value;
        }
        else if (holder is AccessoryRow accessoryRow)
        {
            accessoryRow.Title.Text = item.Title;
            // Every accessory row shares one listener, which receives the row's ItemView and can
            // tell rows apart from it.
            accessoryRow.ItemView.SetOnClickListener(clickListener);
            // For example, a row titled "Sensor" gets the automation id
            // "LiveReadingSettings.row_Sensor".
            accessoryRow.ItemView.ContentDescription = "LiveReadingSettings.row_" + item.Title;
        }
        else if (holder is ThresholdRow thresholdRow)
        {
            if (thresholdRow.Title != null) thresholdRow.Title.Text = item.Title;
            if (thresholdRow.Value != null) thresholdRow.Value.Text = item.Value;
            thresholdRow.ThresholdImageView?.ImageFromResource(item.ImageResource);
        }
        else if (holder is ResetRow resetRow)
        {
            resetRow.ResetButton.Text = TK.LiveReading.ResetSettings.Translate();
            // Removing before adding leaves a recycled reset holder with exactly one handler;
            // removing a handler that is not attached does nothing.
            resetRow.ResetButton.Click -= ResetButton_Click;
            resetRow.ResetButton.Click += ResetButton_Click;
        }
    }

    private void ResetButton_Click(object sender, EventArgs e)
    {
        resetSettingsAction?.Invoke();
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        // viewType is the value GetItemViewType returned for the position, cast back to the enum;
        // any unmatched value yields null.
        return (LiveReadingSettingsRowTypes)viewType switch
        {
            LiveReadingSettingsRowTypes.Section => new LiveReadingTitleRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_live_reading_title_row, parent, false)),
            LiveReadingSettingsRowTypes.MachineId => new MachineIdRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_live_reading_machine_id_row, parent, false), updateMachineIdAction),
            LiveReadingSettingsRowTypes.Accessory => new AccessoryRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_live_reading_accessory_row, parent, false)),
            LiveReadingSettingsRowTypes.Threshold => new ThresholdRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_threshold_row, parent, false)),
            LiveReadingSettingsRowTypes.Reset => new ResetRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.item_reset_row, parent, false)),
            _ => null,
        };
    }

    public override int GetItemViewType(int position)
    {
        // The enum's numeric value is the view type, and it round-trips through the cast in
        // OnCreateViewHolder.
        return (int)Items[position].RowType;
    }
}
