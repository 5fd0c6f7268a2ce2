/*
 * Shows the route filter as a checkable list. Row taps and the clear button go to FilterPresenter,
 * which answers through OnUpdateFilterItems for the whole list and OnSelectItem for one row. The
 * presenter is resumed and asked to populate on every resume, and paused on every pause.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments.Routes;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    /// <summary>
    /// Route filter of the selected company: each checked row is saved at once. RoutesFragment
    /// reloads its list whenever this screen closes.
    /// </summary>
    [Activity(Label = "FilterActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class FilterActivity : BaseCompatActivity, IFilterView
    {
        FilterPresenter presenter;
        FilterAdapter adapter;
        TextView companyNameText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_filter);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            Title = TK.Routes.FilterTitle.Translate();

            companyNameText = FindViewById<TextView>(Resource.Id.companyNameText);

            adapter = new FilterAdapter();
            // The lambda reads the presenter field when a row is tapped, not when it is created,
            // so the presenter can be assigned only at the end of OnCreate.
            adapter.ItemSelected = (index, selected) => presenter.SelectItem(index, selected);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.filterRecyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(adapter);

            var clearButton = FindViewById<Button>(Resource.Id.clearFilterButton);
            clearButton.Text = TK.Routes.ClearFilter.Translate();
            clearButton.Click += (s, a) => presenter.ClearSelection();

            presenter = new FilterPresenter(this);
        }

        /// <summary>
        /// Async void, so OnResume returns before Populate finishes; the loaded items arrive
        /// through OnUpdateFilterItems.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            presenter.Resume();
            await presenter.Populate();
        }

        protected override void OnPause()
        {
            // Pausing the presenter comes before base.OnPause, mirroring the resume order in
            // reverse.
            presenter.Pause();
            base.OnPause();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Up finishes the activity instead of navigating, so the caller's screen is shown
            // again.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Also called when the stored filter is refreshed, which may happen off the main thread.
        /// </summary>
        public void OnUpdateFilterItems(List<FilterItem> items, string companyName)
        {
            RunOnUiThread(() =>
            {
                companyNameText.Text = companyName;
                // The whole list is replaced and redrawn, because the company and its items may
                // both have changed.
                adapter.UpdateItems(items);
                adapter.NotifyDataSetChanged();
            });
        }

        public void OnSelectItem(int index, bool selected)
        {
            // Only the row at index is updated and redrawn, so the rest of the list keeps its
            // state.
            adapter.SelectItem(index, selected);
            adapter.NotifyItemChanged(index);
        }
    }
}
