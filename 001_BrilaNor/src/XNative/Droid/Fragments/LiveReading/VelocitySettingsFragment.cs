/*
 * Shows the velocity settings as a list of machine-class and mount checkboxes, alert and danger
 * thresholds and footer descriptions, driven by VelocitySettingsPresenter. The presenter supplies
 * sections through OnUpdateView, which flattens them into VelocitySettingRowItem rows, and
 * VelocitySettingsAdapter picks a holder for each row from its VelocityCellTypes value. Two kinds
 * of tap go back to the presenter. A tap on a checkbox row reaches the fragment's OnClick and
 * becomes ItemSelected, while a tap on a row's info icon calls InfoTapped with that row's kind.
 * OnShowMediumMachine and OnShowLargeMachine both open the machine-info screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.LiveReading
{
    /// <summary>
    /// Row model shared by every velocity row kind, with each holder reading only the fields it
    /// shows. Value is already text here, unlike the numeric value on temperature rows.
    /// </summary>
    public class VelocitySettingRowItem
    {
        public VelocityCellTypes RowType { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
        public string ImageResource { get; set; }
        public bool IsChecked { get; set; }
        public bool HasImage { get; set; }
    }

    public class VelocityCheckboxRow : RecyclerView.ViewHolder
    {
        private readonly Action<VelocityCellTypes> tappedAction;
        /// <summary>
        /// Fixed when the holder is created. Since holders are reused only for the same view type,
        /// it matches every row bound to this holder.
        /// </summary>
        private VelocityCellTypes rowType { get; }

        public ImageView CheckboxImageView { get; }

        public TextView TitleTextView { get; set; }

        public ImageView InfoImageView { get; set; }

        public VelocityCheckboxRow(View itemView, Action<VelocityCellTypes> tappedAction, VelocityCellTypes rowType) : base(itemView)
        {
            this.tappedAction = tappedAction;
            this.rowType = rowType;
            CheckboxImageView = itemView.FindViewById<ImageView>(Resource.Id.velocitySettingsCheckboxRow_imageView);
            TitleTextView = itemView.FindViewById<TextView>(Resource.Id.velocitySettingsCheckboxRow_title);
            InfoImageView = itemView.FindViewById<ImageView>(Resource.Id.velocitySettingsCheckboxRow_infoImageView);
            // Only the info icon raises the row-kind callback; a tap elsewhere on the row goes to
            // the click listener set during binding.
            InfoImageView.Click += InfoImageViewOnClick;
        }

        private void InfoImageViewOnClick(object sender, EventArgs e)
        {
            tappedAction?.Invoke(rowType);
        }
    }

    public class VelocityDescriptionRow : RecyclerView.ViewHolder
    {
        public TextView TextView { get; set; }

        public VelocityDescriptionRow(View itemView) : base(itemView)
        {
            TextView = itemView.FindViewById<TextView>(Resource.Id.velocitySettingsDescriptionRow_title);
        }
    }

    /// <summary>
    /// A row's view type is its VelocityCellTypes value, so GetItemViewType and OnCreateViewHolder
    /// must agree on that enum. Medium, large, rigid and flexible rows share the checkbox layout,
    /// and the two threshold kinds share the threshold layout.
    /// </summary>
    public class VelocitySettingsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The fragment itself, set as the click listener of each checkbox row so that its OnClick
        /// can find the row by layout position.
        /// </summary>
        private readonly View.IOnClickListener clickListener;
        private readonly Action<VelocityCellTypes> tappedAction;
        public List<VelocitySettingRowItem> Items { get; set; }

        public VelocitySettingsAdapter(View.IOnClickListener onClickListener, Action<VelocityCellTypes> tappedAction)
        {
            clickListener = onClickListener;
            this.tappedAction = tappedAction;
        }

        public override int ItemCount => Items?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            switch (holder)
            {
                case LiveReadingTitleRow titleRow:
                    titleRow.Title.Text = item.Title;
                    break;
                case VelocityCheckboxRow checkboxRow:
                    // Each child view is set only if the layout provided it.
                    if (checkboxRow.TitleTextView != null)
                    {
                        checkboxRow.TitleTextView.Text = item.Title;
                    }

                    if (checkboxRow.CheckboxImageView != null)
                    {
                        checkboxRow.CheckboxImageView.Visibility = LiveReadingUtils.BoolToVisibility(item.IsChecked, false);
                    }

                    // HasImage is set in OnUpdateView, and only for medium and large machine rows.
                    if (checkboxRow.InfoImageView != null)
                    {
                        checkboxRow.InfoImageView.Visibility = LiveReadingUtils.BoolToVisibility(item.HasImage, true);
                    }
                    // Set again on every bind. Within this adapter, only checkbox rows pass their
                    // taps on to the fragment.
                    checkboxRow.ItemView.SetOnClickListener(clickListener);
                    // Gives each row a fixed description built from its kind, for example
                    // VelocitySettings.row_RigidMount.
                    checkboxRow.ItemView.ContentDescription = $"VelocitySettings.row_{item.RowType}";
                    break;
                case ThresholdRow thresholdRow:
                    thresholdRow.Title.Text = item.Title;
                    thresholdRow.Value.Text = item.Value;
                    thresholdRow.Value.ContentDescription = "VelocitySettings.text_velocity_threshold_value";
                    LiveReadingUtils.ImageFromResource(thresholdRow.ThresholdImageView, item.ImageResource);
                    break;
                case VelocityDescriptionRow descriptionRow:
                    descriptionRow.TextView.Text = item.Title;
                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var item = (VelocityCellTypes)viewType;
            switch (item)
            {
                case VelocityCellTypes.Section:
                    return new LiveReadingTitleRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.liveReading_titleRow, parent, false));
                case VelocityCellTypes.MediumMachine:
                case VelocityCellTypes.LargeMachine:
                case VelocityCellTypes.RigidMount:
                case VelocityCellTypes.FlexibleMount:
                    return new VelocityCheckboxRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.velocitySettings_checkboxRow, parent, false), tappedAction, item);
                case VelocityCellTypes.DangerThresholds:
                case VelocityCellTypes.AlertThresholds:
                    return new ThresholdRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.liveReading_thresholdRow, parent, false));
                case VelocityCellTypes.Description:
                    return new VelocityDescriptionRow(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.velocitySettings_description, parent, false));
                default:
                    return null;
            }
        }

        public override int GetItemViewType(int position)
        {
            return (int)Items[position].RowType;
        }
    }

    /// <summary>
    /// Owns the presenter and implements IVelocitySettingsView for it; its OnClick receives taps
    /// from checkbox rows.
    /// </summary>
    public class VelocitySettingsFragment : BaseFragment, IVelocitySettingsView
    {
        private VelocitySettingsPresenter presenter;
        private RecyclerView recyclerView;
        private VelocitySettingsAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.velocitySettings_view, container, false);
            Title = VelocitySettingsPresenter.Title.Translate();
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.velocitySettings_list);
            // The info-tap callback reads presenter when a tap arrives, so creating the adapter
            // before the presenter is fine.
            adapter = new VelocitySettingsAdapter(this, itemType =>
            {
                presenter.InfoTapped(itemType);
            });
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(container.Context));
            var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical)
            {
                Drawable = Context.GetDrawable(Resource.Drawable.notification_divider)
            };
            recyclerView.AddItemDecoration(dividerItemDecoration);
            presenter = new VelocitySettingsPresenter(this);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Runs after OnCreateView has created the presenter and adapter, so InitView can call
            // back into OnUpdateView with both in place.
            presenter.InitView();
        }

        public override void OnClick(View v)
        {
            // A null position means the list field is not set, and the tap is ignored.
            var position = recyclerView?.GetChildLayoutPosition(v);
            if (position == null)
            {
                return;
            }

            var pos = (int)position;
            var item = adapter.Items[pos];
            // Only the row kind is passed on; what selecting it means is left to the presenter.
            presenter.ItemSelected(new VelocitySettingsItem { ItemType = item.RowType });
        }

        /// <summary>
        /// Flattens sections into rows. Each section gives a header with its translated name in
        /// upper case, one row per sub-item, then a description row if the section has a footer.
        /// For example, a section with four items and a footer gives six rows.
        /// </summary>
        public void OnUpdateView(List<VelocitySectionItem> items)
        {
            var rows = new List<VelocitySettingRowItem>();

            foreach (var item in items)
            {
                rows.Add(new VelocitySettingRowItem
                {
                    Title = item.SectionName.Translate().ToUpperInvariant(),
                    RowType = VelocityCellTypes.Section,
                });

                foreach (var subItem in item.Items)
                {
                    // The info-icon flag is true only for medium and large machine rows. Text is
                    // translated without a null check.
                    rows.Add(new VelocitySettingRowItem
                    {
                        RowType = subItem.ItemType,
                        ImageResource = subItem.ImageResource,
                        Title = subItem.Text.Translate(),
                        IsChecked = subItem.IsChecked,
                        Value = subItem.Value,
                        HasImage = subItem.ItemType == VelocityCellTypes.MediumMachine || subItem.ItemType == VelocityCellTypes.LargeMachine
                    });
                }

                // A null footer adds no row. On the description row, the checkbox and icon flags
                // are set to false explicitly.
                if (item.Footer != null)
                {
                    rows.Add(new VelocitySettingRowItem { RowType = VelocityCellTypes.Description, Title = item.Footer.Translate(), IsChecked = false, HasImage = false });
                }
            }
            adapter.Items = rows;
            adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Both machine sizes open the same info screen, and no size is passed to it.
        /// </summary>
        public void OnShowLargeMachine()
        {
            NavigationService.NavigateTo(new LiveReadingMachineInfoFragment(), false);
        }

        public void OnShowMediumMachine()
        {
            NavigationService.NavigateTo(new LiveReadingMachineInfoFragment(), false);
        }
    }
}
