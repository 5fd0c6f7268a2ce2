/*
 * Shows a list of unit choices with a mark beside each selected one, backed by a RecyclerView. The
 * fragment builds its presenter at construction. In OnCreateView it wires an adapter that uses the
 * fragment itself as the click listener, then calls presenter.Populate. OnUpdateView swaps the
 * adapter's whole item list and redraws every row. A tapped row's layout position is mapped back
 * to its item and passed to presenter.UnitSelected.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;
using System.Collections.Generic;
using static BrilaNor.Core.Utils.TK.More;

namespace BrilaNor.Droid.Fragments.More
{
    public class UnitSelectRow : RecyclerView.ViewHolder
    {
        public TextView UnitName { get; private set; }
        public ImageView Selected { get; private set; }

        public UnitSelectRow(View itemView) : base(itemView)
        {
            UnitName = itemView.FindViewById<TextView>(Resource.Id.row_value);
            Selected = itemView.FindViewById<ImageView>(Resource.Id.row_selected);
        }
    }

    public class UnitSelectAdapter : RecyclerView.Adapter
    {
        private readonly View.IOnClickListener clickListener;

        public List<UnitSelectItem> Items { get; set; }

        public UnitSelectAdapter(View.IOnClickListener onClickListener)
        {
            this.clickListener = onClickListener;
        }

        /// <summary>
        /// Until Items is set, a null list yields zero rows, so binding never indexes into it.
        /// </summary>
        public override int ItemCount => Items?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is UnitSelectRow viewHolder)
            {
                var item = Items[position];

                viewHolder.UnitName.Text = item.Title.Translate();
                // Invisible rather than Gone keeps the mark's space reserved, so the row layout
                // stays the same whether or not the unit is selected.
                viewHolder.Selected.Visibility = item.Selected ? ViewStates.Visible : ViewStates.Invisible;
                // Every row shares one listener, and OnClick later identifies the tapped row by
                // its layout position.
                viewHolder.ItemView.SetOnClickListener(clickListener);
                // Built from the translated title, so a row whose title displays as "kg" gets
                // "Unit.row_value_kg".
                viewHolder.ItemView.ContentDescription = "Unit.row_value_" + viewHolder.UnitName.Text;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.list_item_unit_select_view, parent, false);

            return new UnitSelectRow(view);
        }
    }

    public class UnitSelectionFragment : BaseFragment, IUnitSelectView
    {
        private readonly UnitSelectPresenter presenter;

        private RecyclerView recyclerView;
        private UnitSelectAdapter adapter;

        public UnitSelectionFragment()
        {
            this.presenter = new UnitSelectPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.view_unit_select, container, false);

            Title = UnitSelectionTitle.Translate();

            this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            adapter = new UnitSelectAdapter(this);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(container.Context));
            // Runs after the adapter is created and attached, because OnUpdateView writes straight
            // into the adapter.
            presenter.Populate();

            return view;
        }

        public override void OnClick(View v)
        {
            // If the RecyclerView has not been created yet, position is null and the click is
            // ignored.
            var position = this.recyclerView?.GetChildLayoutPosition(v);
            if (position.HasValue)
            {
                UnitSelectItem item = adapter.Items[position.Value];
                presenter.UnitSelected(item);
            }
        }

        public void OnUpdateView(List<UnitSelectItem> items)
        {
            // Assigns the caller's list reference, and NotifyDataSetChanged then rebinds every
            // row.
            adapter.Items = items;
            adapter.NotifyDataSetChanged();
        }
    }
}
