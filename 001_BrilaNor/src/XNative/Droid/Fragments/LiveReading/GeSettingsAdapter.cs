/*
 * Feeds a RecyclerView with three kinds of settings rows: section titles, editable inputs and
 * read-only threshold rows. Each GeSettingRowItem's RowType doubles as the view type, so
 * GetItemViewType and OnCreateViewHolder pick the holder class from it, and OnBindViewHolder fills
 * each holder by matching its class. Input holders push every text change, tagged with their row
 * type, to the callback handed to the adapter. Binding also marks the item initialized, and
 * AllItemsInitialized lets the owner ignore changes until every row has been bound once.
 * UpdateThresholds rewrites the Danger and Alert rows in place and refreshes only those positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.XNative.Droid.Utils;
using Object = Java.Lang.Object;

namespace BrilaNor.XNative.Droid.Fragments.LiveReading
{
    /// <summary>
    /// Plain data for one row. IsInitialized starts false and is set to true only by
    /// OnBindViewHolder.
    /// </summary>
    public class GeSettingRowItem
    {
        public GeSettingTypes RowType { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// A null Value leaves an input row's current text untouched when the row is bound, while a
        /// threshold row shows it as empty text.
        /// </summary>
        public string? Value { get; set; }
        public string? ImageResource { get; set; }
        public bool IsInitialized { get; set; }
    }

    /// <summary>
    /// Editable row. BearingDesignation takes text and the other inputs take numbers, and every text change is
    /// reported with this row's type.
    /// </summary>
    public class GeInputRow : RecyclerView.ViewHolder
    {
        public GeSettingTypes ItemType { get; }
        private Action<string, GeSettingTypes>? updateAction { get; }
        public EditText Input { get; }

        public GeInputRow(View itemView, Action<string, GeSettingTypes>? updateAction, GeSettingTypes itemType) : base(itemView)
        {
            this.updateAction = updateAction;
            ItemType = itemType;
            Input = itemView.FindViewById<EditText>(Resource.Id.edt_row_item);
            // Every type other than BearingDesignation gets numeric input. The type is fixed for
            // the holder's life because OnCreateViewHolder builds one holder class per view type.
            Input.InputType = itemType == GeSettingTypes.BearingDesignation ? InputTypes.ClassText : InputTypes.ClassNumber;
            Input.TextChanged += InputOnTextChanged;
        }

        public void InputOnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Sends the field's whole current text rather than the changed span, so the callback
            // always receives the full value.
            updateAction?.Invoke(Input.Text, ItemType);
        }
    }

    public class GeSettingsAdapter : RecyclerView.Adapter
    {
        private readonly Action<string, GeSettingTypes>? changedAction;

        public List<GeSettingRowItem> Items { get; set; }

        public GeSettingsAdapter(Action<string, GeSettingTypes>? changedAction)
        {
            this.changedAction = changedAction;
        }

        /// <summary>
        /// Only the first row of each type is updated, and NotifyItemChanged rebinds just that
        /// position. If a row type is absent, it is skipped without error.
        /// </summary>
        public void UpdateThresholds(string danger, string alert)
        {
            var currentDanger = Items.FirstOrDefault(x => x.RowType == GeSettingTypes.Danger);
            if (currentDanger != null)
            {
                var index = Items.IndexOf(currentDanger);
                currentDanger.Value = danger;
                NotifyItemChanged(index);
            }

            var currentAlert = Items.FirstOrDefault(x => x.RowType == GeSettingTypes.Alert);
            if (currentAlert != null)
            {
                var index = Items.IndexOf(currentAlert);
                currentAlert.Value = alert;
                NotifyItemChanged(index);
            }
        }


        /// <summary>
        /// A null Items list counts as zero rows, so the adapter can be attached before any data is
        /// set.
        /// </summary>
        public override int ItemCount => Items?.Count ?? 0;

        /// <summary>
        /// This is true only once every row has passed through OnBindViewHolder. For an empty list,
        /// All returns true.
        /// </summary>
        public bool AllItemsInitialized => Items.All(x => x.IsInitialized);

        public override void OnViewRecycled(Object holder)
        {
            if (holder is GeInputRow geInput)
            {
                // The handler is detached when the row is recycled and attached again when the
                // holder is next bound.
                geInput.Input.TextChanged -= geInput.InputOnTextChanged;
            }

            base.OnViewRecycled(holder);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];

            switch (holder)
            {
                case LiveReadingTitleRow titleRow:
                    titleRow.Title.Text = item.Title;
                    break;

                case GeInputRow geInputRow:
                    // Removing the handler before adding it keeps exactly one subscription,
                    // whether or not OnViewRecycled already detached it.
                    geInputRow.Input.TextChanged -= geInputRow.InputOnTextChanged;
                    geInputRow.Input.TextChanged += geInputRow.InputOnTextChanged;
                    // Assigning Text raises TextChanged, so on the first bind this change reaches
                    // the callback while this item's IsInitialized is still false.
                    if (geInputRow.Input != null && item.Value != null)
                    {
                        geInputRow.Input.Text = item.Value;
                    }
                    geInputRow.Input.ContentDescription = $"GeSettings.row_{geInputRow.ItemType}";
                    break;

                case ThresholdRow thresholdRow:
                    thresholdRow.Title.Text = item.Title;
                    thresholdRow.Value.Text = item.Value;
                    thresholdRow.Value.ContentDescription = "GeSettings.text_ge_threshold_value";
                    LiveReadingUtils.ImageFromResource(thresholdRow.ThresholdImageView, item.ImageResource);
                    break;
            }

            // This is set after the views are filled, so text changes raised during this bind
            // still see the item as uninitialized.
            item.IsInitialized = true;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // This is the inverse of GetItemViewType: the int is the row's GeSettingTypes value,
            // so a BoreSize row gets a GeInputRow built with mode BoreSize.
            var mode = (GeSettingTypes)viewType;

            switch (mode)
            {
                case GeSettingTypes.Section:
                    return new LiveReadingTitleRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_title, parent, false));

                case GeSettingTypes.BoreSize:
                case GeSettingTypes.Rpm:
                case GeSettingTypes.BearingDesignation:
                    return new GeInputRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_metadata_input, parent, false), changedAction, mode);

                case GeSettingTypes.Alert:
                case GeSettingTypes.Danger:
                    return new ThresholdRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_threshold_ge, parent, false));

                default:
                    return null;
            }
        }

        public override int GetItemViewType(int position) => (int)Items[position].RowType;
    }
}
