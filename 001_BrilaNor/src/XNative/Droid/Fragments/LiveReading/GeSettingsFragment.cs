/*
 * Hosts the settings list. It builds the adapter, whose change callback forwards edits to
 * GeSettingsPresenter, and calls the presenter's InitView once the view exists. The presenter
 * answers through IGeSettingsView: OnSetItems flattens the sections into adapter rows, and
 * OnValuesChanged pushes new threshold texts into the Danger and Alert rows.
 */
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.LiveReading;
using System.Collections.Generic;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Fragments.LiveReading
{
    public class GeSettingsFragment : BaseFragment, IGeSettingsView
    {
        GeSettingsPresenter presenter;
        RecyclerView recyclerView;
        GeSettingsAdapter adapter;

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_live_reading_settings, container, false);
            Title = GeSettingsPresenter.Title.Translate();

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview_ge_entry);

            // The lambda reads adapter and presenter when it runs, not when it is created, and
            // both fields are assigned in this method. Edits are dropped until every row has been
            // bound, which filters out the TextChanged events that binding itself causes.
            adapter = new GeSettingsAdapter((newValue, itemType) =>
            {
                if (!adapter.AllItemsInitialized)
                {
                    return;
                }
                presenter.UpdateValue(newValue, itemType);
            });

            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(container!.Context));
            var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical)
            {
                Drawable = Context!.GetDrawable(Resource.Drawable.custom_list_divider)
            };
            recyclerView.AddItemDecoration(dividerItemDecoration);
            // The presenter is created after the adapter and RecyclerView are wired up, so its
            // later calls into OnSetItems and OnValuesChanged find an adapter ready.
            presenter = new GeSettingsPresenter(this, updateViewOnValueChanges: false);
            return view;
        }

        public void OnValuesChanged(string dangerValue, string alertValue)
        {
            adapter.UpdateThresholds(dangerValue, alertValue);
        }

        public override void OnViewCreated(View view, Bundle? savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            presenter.InitView();
        }

        /// <summary>
        /// Each section becomes an upper-cased title row followed by its items. For example, two
        /// sections with three and two items give seven rows. A null item title becomes an empty
        /// string.
        /// </summary>
        public void OnSetItems(List<GeSectionItem> items)
        {
            var adapterItems = new List<GeSettingRowItem>();
            foreach (var section in items)
            {
                adapterItems.Add(new GeSettingRowItem()
                {
                    Title = section.SectionName.Translate().ToUpperInvariant(),
                    RowType = GeSettingTypes.Section
                });
                foreach (var item in section.Items)
                {
                    adapterItems.Add(new GeSettingRowItem()
                    {
                        RowType = item.ItemType,
                        ImageResource = item.ImageResource,
                        Title = item.Title != null ? item.Title.Translate() : string.Empty,
                        Value = item.Value
                    });
                }
            }

            // Every row in the new list starts uninitialized, so edits are ignored again until all
            // of these rows have been bound.
            adapter.Items = adapterItems;
            adapter.NotifyDataSetChanged();
        }
    }
}
