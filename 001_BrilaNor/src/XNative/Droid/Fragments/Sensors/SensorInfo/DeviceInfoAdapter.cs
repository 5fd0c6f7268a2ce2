/*
 * Turns a list of DeviceSectionViewModel into a sectioned RecyclerView of device settings.
 * SectionAdapter maps each flat position to a section index, a row index and a header flag through
 * GetSectionRow. GetItemViewType maps each row's DeviceInfoRowType to one of three cell kinds, or
 * to SectionHeader. OnCreateViewHolder builds the matching cell, and OnBindViewHolder fills it.
 * Edits go to the callback cb: text fields report when they lose focus, the switch reports on
 * change, and a long press on the Settings header raises its own event. Because holders are
 * recycled, each bind removes event handlers before adding the one the current row needs.
 */
using System.Collections.Generic;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Viewholders;
using View = Android.Views.View;

namespace BrilaNor.XNative.Droid.Fragments.Sensors.SensorInfo
{
    public class DeviceInfoAdapter : SectionAdapter
    {
        /// <summary>
        /// View-type ids returned by RowTypeToInt. They must not collide with the base class's
        /// SectionHeader value.
        /// </summary>
        const int INPUT_CELL = 0;
        const int SWITCH_CELL = 1;
        const int VALUE_CELL = 2;

        /// <summary>
        /// View Models
        /// </summary>
        public List<DeviceSectionViewModel> ViewModels { get; set; }

        /// <summary>
        /// Reference to our Interface
        /// </summary>
        readonly IDeviceInfoAdapter cb;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cb"></param>
        public DeviceInfoAdapter(IDeviceInfoAdapter cb)
        {
            this.cb = cb;
        }

        /// <summary>
        /// A null ViewModels shows an empty list instead of failing.
        /// </summary>
        protected override int NumberOfSections => ViewModels?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A header position binds only if the holder is a SectionHeaderCell. Otherwise
            // execution falls through to row binding with the indices GetSectionRow produced.
            GetSectionRow(position, out int sectionIndex, out int rowIndex, out bool isSectionRow);
            if (isSectionRow)
            {
                // Configure Section Header
                if (holder is SectionHeaderCell cell)
                {
                    cell.Title.Text = ViewModels[sectionIndex].TitleText.Translate();
                    cell.Title.ContentDescription = ViewModels[sectionIndex].AutomationId;
                    // A long press on the settings title opens the debug screen.
                    cell.Title.LongClick -= SettingsTitle_LongClick;
                    // The handler was removed just above, so a recycled header cell only gets the
                    // long-press handler when it now shows the Settings section.
                    if (ViewModels[sectionIndex].TitleText == Core.Utils.TK.LiveReading.Settings)
                        cell.Title.LongClick += SettingsTitle_LongClick;
                    return;
                }
            }

            // Row positions exist only when NumberOfSections is above zero, so ViewModels is
            // non-null here.
            var viewModel = ViewModels[sectionIndex].Rows[rowIndex];
            switch (holder)
            {
                // Configure TitleAndTextInputCell
                case TitleAndTextInputCell textInputCell:
                    textInputCell.Configuration = TitleAndDescriptionCellConfiguration.Description;
                    textInputCell.TitleText.Text = viewModel.TextLeft.Translate();
                    textInputCell.ValueEditText.Text = viewModel.TextRight;
                    textInputCell.ValueEditText.Hint = viewModel.HintText?.Translate();
                    textInputCell.ValueEditText.ContentDescription = viewModel.AutomationId;
                    // Name and lubricant fields allow 8 characters of plain text. The grease
                    // density branch below overrides this to 4 characters of decimal numeric
                    // input, so "0.95" fits but "0.955" does not.
                    textInputCell.SetTextInputLength(8);
                    textInputCell.ValueEditText.InputType = InputTypes.ClassText;
                    // All three handlers are removed, because the recycled cell may previously
                    // have shown another input row. Without this, one field would report to two
                    // callbacks.
                    textInputCell.ValueEditText.FocusChange -= DeviceName_FocusChange;
                    textInputCell.ValueEditText.FocusChange -= Lubricant_FocusChange;
                    textInputCell.ValueEditText.FocusChange -= GreaseDensity_FocusChange;
                    // add the correct listener for the rowType
                    if (viewModel.RowType == DeviceInfoRowType.DeviceNameRow)
                    {
                        textInputCell.ValueEditText.FocusChange += DeviceName_FocusChange;
                    }
                    else if (viewModel.RowType == DeviceInfoRowType.LubricantRow)
                    {
                        textInputCell.ValueEditText.FocusChange += Lubricant_FocusChange;
                    }
                    else if (viewModel.RowType == DeviceInfoRowType.GreaseDensityRow)
                    {
                        textInputCell.ValueEditText.FocusChange += GreaseDensity_FocusChange;
                        textInputCell.ValueEditText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                        textInputCell.SetTextInputLength(4);
                    }

                    break;
                // Configure DescriptionAndSwitchCell
                case DescriptionAndSwitchCell switchCell:
                    switchCell.TextLabel.Text = viewModel.TextLeft.Translate();
                    switchCell.SetChecked(viewModel.IsDefaultDevice);
                    // OnSwitchChanged is assigned rather than added, so a rebound cell keeps a
                    // single callback.
                    switchCell.OnSwitchChanged = (isChecked) => cb?.SwitchChanged(isChecked);
                    switchCell.Switch.ContentDescription = viewModel.AutomationId;
                    break;
                case TitleAndDescriptionHorizontalCell titleAndDescriptionHorizontalCell:
                    titleAndDescriptionHorizontalCell.Configuration = TitleAndDescriptionCellConfiguration.Description;
                    titleAndDescriptionHorizontalCell.TitleLabel.Text = viewModel.TextLeft.Translate();
                    titleAndDescriptionHorizontalCell.DescriptionLabel.Text = viewModel.TextRight;
                    titleAndDescriptionHorizontalCell.DescriptionLabel.ContentDescription = viewModel.AutomationId;
                    break;
            }
        }

        /// <summary>
        /// Reaches the callback only for the Settings header, the one header that gets this
        /// handler.
        /// </summary>
        private void SettingsTitle_LongClick(object sender, View.LongClickEventArgs e) => cb?.OnSettingsTitleLongClick();

        /// <summary>
        /// Reports only when focus leaves the field, and sends the field's full text. This handler
        /// and the two below follow the same pattern.
        /// </summary>
        private void Lubricant_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                cb?.OnLubricantChanged((sender as EditText).Text);
            }
        }

        private void DeviceName_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                cb?.OnDeviceNameChanged((sender as EditText).Text);
            }
        }

        private void GreaseDensity_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                cb?.OnGreaseDensityChanged((sender as EditText).Text);
            }
        }

        /// <summary>
        /// viewType values come from GetItemViewType, so each type here matches a type that method
        /// can return.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case SectionHeader:
                    return SectionHeaderCell.Create(parent);
                case INPUT_CELL:
                    return TitleAndTextInputCell.Create(parent);
                case SWITCH_CELL:
                    return DescriptionAndSwitchCell.Create(parent);
                case VALUE_CELL:
                    return TitleAndDescriptionHorizontalCell.Create(parent);
            }

            return null;
        }

        protected override int NumberOfRowsInSection(int section)
        {
            // Rows of one section, not counting its header position, which SectionAdapter adds.
            return ViewModels[section].Rows.Count;
        }

        public override int GetItemViewType(int position)
        {
            GetSectionRow(position, out int sectionIndex, out int rowIndex, out bool isSectionRow);
            if (isSectionRow)
            {
                return SectionHeader;
            }

            var viewModel = ViewModels[sectionIndex].Rows[rowIndex];
            return RowTypeToInt(viewModel.RowType);
        }

        /// <summary>
        /// The three text-input row types share INPUT_CELL. OnBindViewHolder tells them apart by
        /// RowType.
        /// </summary>
        private int RowTypeToInt(DeviceInfoRowType rowType)
        {
            switch (rowType)
            {
                case DeviceInfoRowType.DeviceNameRow:
                case DeviceInfoRowType.LubricantRow:
                case DeviceInfoRowType.GreaseDensityRow:
                    return INPUT_CELL;
                case DeviceInfoRowType.SwitchRow:
                    return SWITCH_CELL;
                case DeviceInfoRowType.ValueRow:
                    return VALUE_CELL;
                default: return -666;
            }
        }
    }
}
