/*
 * Backs a checkbox list of FilterItem entries. Each row shows the item's display name and selected
 * state, plus an indent margin for level-1 items. A checkbox click reports the row position and
 * new checked state through ItemSelected. The adapter's own list changes only through UpdateItems
 * and SelectItem.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;

namespace BrilaNor.XNative.Droid.Fragments.Routes;

public class FilterViewHolder : RecyclerView.ViewHolder
{
    public View MarginView { get; private set; }

    public CheckBox SelectedCheckBox { get; private set; }

    public TextView Name { get; private set; }

    public FilterViewHolder(View itemView, Action<int, bool> listener) : base(itemView)
    {
        MarginView = itemView.FindViewById<View>(Resource.Id.filterMargin);

        SelectedCheckBox = itemView.FindViewById<CheckBox>(Resource.Id.selectedCheckBox);
        // LayoutPosition is the row's position as currently laid out; it is sent with the checkbox
        // state right after the click.
        SelectedCheckBox.Click += (sender, e) => listener(LayoutPosition, SelectedCheckBox.Checked);

        Name = itemView.FindViewById<TextView>(Resource.Id.filterText);
    }
}

public class FilterAdapter : RecyclerView.Adapter
{
    public Action<int, bool> ItemSelected { get; set; }

    private List<FilterItem> FilterItems { get; set; } = new();
    private void OnClick(int position, bool selected) => ItemSelected?.Invoke(position, selected);

    public void UpdateItems(List<FilterItem> items)
    {
        // Copies the list, so later additions or removals in the caller's list do not reach the
        // adapter; the FilterItem objects themselves are shared.
        FilterItems = new(items);
    }

    public void SelectItem(int index, bool selected)
    {
        // Changes the shared FilterItem in place; the index must be within the list or the indexer
        // throws.
        FilterItems[index].Selected = selected;
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        var plainHolder = holder as FilterViewHolder;
        var item = FilterItems[position];
        plainHolder.Name.Text = item.DisplayName;
        plainHolder.Name.ContentDescription = "filter.row_text_plant_and_site";
        plainHolder.SelectedCheckBox.ContentDescription = "filter.row_checkbox_plant_and_site";
        plainHolder.SelectedCheckBox.Checked = item.Selected;
        // Level-1 rows show the margin view as an indent; every other level hides it.
        plainHolder.MarginView.Visibility = item.Level == 1 ? ViewStates.Visible : ViewStates.Gone;
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FilterRow, parent, false);

        return new FilterViewHolder(itemView, OnClick);
    }

    public override int ItemCount => FilterItems.Count;
}
