/*
 * Shows the temperature-threshold settings as a list built from TempSettingsPresenter's sections
 * and sends each edited value back to it. OnCreateView wires the adapter's change callback to
 * ChangeValue and creates the presenter. OnViewCreated then asks the presenter to fill the view,
 * and the presenter answers through OnRefreshView, which replaces the adapter's rows. Each section
 * becomes a header row followed by one row per sub-item.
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

namespace BrilaNor.XNative.Droid.Fragments.LiveReading
{
    public class TempSettingsFragment : BaseFragment, ITempSettingsView
    {
        private TempSettingsPresenter presenter;
        private RecyclerView recyclerView;
        private TempSettingsAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.liveReadingTempSettings_view, container, false);
            Title = TempSettingsPresenter.Title.Translate();
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.tempSettings_recyclerView);
            // The callback reads presenter when an edit arrives, so it may be created before the
            // presenter. The async lambda's task is not awaited by the row that raises it.
            adapter = new TempSettingsAdapter(async (newValue, itemType) => await presenter.ChangeValue(newValue, itemType));
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(container.Context));
            var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical)
            {
                Drawable = Context.GetDrawable(Resource.Drawable.notification_divider)
            };
            recyclerView.AddItemDecoration(dividerItemDecoration);
            presenter = new TempSettingsPresenter(this);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Runs once per created view, after OnCreateView has set up both the adapter and the
            // presenter that InitView calls back through.
            presenter.InitView();
        }

        public void OnRefreshView(List<TempSectionItem> items)
        {
            var rows = new List<TempSettingRowItem>();

            foreach (var item in items)
            {
                rows.Add(new TempSettingRowItem
                {
                    Title = item.SectionName.Translate(),
                    RowType = TempSettingTypes.Section
                });

                foreach (var subItem in item.Items)
                {
                    // Sub-item rows take their kind straight from the presenter and carry no
                    // title; the adapter reads Value and ImageResource only for these rows.
                    rows.Add(new TempSettingRowItem
                    {
                        RowType = subItem.TempSettingType,
                        Value = subItem.Value,
                        ImageResource = subItem.ImageResource
                    });
                }
            }
            adapter.Items = rows;
            adapter.NotifyDataSetChanged();
        }
    }
}
