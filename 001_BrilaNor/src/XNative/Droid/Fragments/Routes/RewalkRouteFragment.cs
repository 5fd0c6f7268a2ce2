/*
 * Shows the rewalkable routes in a RecyclerView backed by a RewalkRouteAdapter and passes itself
 * to a RewalkRoutePresenter as the view that receives results. On each resume it subscribes to row
 * taps and asks the presenter to load route templates. Results come back through
 * OnRewalkableRoutesUpdated, which swaps the whole list, and OnRewalkableRouteUpdated, which
 * replaces one entry. A tapped route must be confirmed in a dialog before the presenter is told
 * its id. OnNavigateToFunctionalLocationsView opens an FLFragment for a given route.
 */
using Android.OS;
using Android.Views;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class RewalkRouteFragment : BaseFragment, IUpdateRecyclerViewAdapter<RewalkableRouteViewModel>, IRewalkRouteView
    {
        private RewalkRoutePresenter presenter;
        private RecyclerView recyclerView;
        private RewalkRouteAdapter mAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            mAdapter = new RewalkRouteAdapter();

            View view = inflater.Inflate(Resource.Layout.recyclerview_child_layout, container, false);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerChild);
            recyclerView.HasFixedSize = true;

            LinearLayoutManager layoutManager = new LinearLayoutManager(container.Context);
            recyclerView.SetLayoutManager(layoutManager);
            recyclerView.SetAdapter(mAdapter);

            Title = TK.Routes.RewalkRoute.Translate();

            presenter = new RewalkRoutePresenter(this);

            return view;
        }

        public override async void OnResume()
        {
            // Subscribing here and unsubscribing in OnPause stops taps from reaching a paused
            // fragment and keeps the handler from being added twice across resumes.
            mAdapter.RouteTemplateClick += OnItemClick;

            base.OnResume();

            // Runs on every resume, not only the first, so returning to the screen reloads the
            // templates.
            await presenter.LoadRouteTemplates();
        }

        public override void OnPause()
        {
            mAdapter.RouteTemplateClick -= OnItemClick;

            base.OnPause();
        }

        private async void OnItemClick(string id, string name)
        {
            string[] params1 = { TK.Routes.RewalkRoute.Translate(), TK.CancelButtonTitle.Translate() };
            string message = TK.Routes.CreateRewalkRouteConfirmationWithArg(name).Translate();

            int val = await DialogExtensions.ShowOptionsDialog(Context, params1, message);
            // Only a result of 0 goes on; params1 lists the rewalk option first and cancel second.
            if (val != 0) return;

            await presenter.RouteTemplateSelected(id);
        }

        public void OnNavigateToFunctionalLocationsView(string routeId, string routeName)
        {
            var fragment = FLFragment.CreateFragment(routeId, routeName);
            NavigationService?.NavigateTo(fragment, true);
        }

        public void OnRewalkableRouteUpdated(RewalkableRouteViewModel vm)
        {
            var index = mAdapter.InternalItems.FindIndex(r => r.Id == vm.Id);
            // Updates for a route not in the current list are ignored.
            if (index == -1) return;

            mAdapter.InternalItems[index] = vm;
            mAdapter.NotifyItemChanged(index);
        }

        public void OnRewalkableRoutesUpdated(List<RewalkableRouteViewModel> vms)
        {
            // SequenceEqual compares items with Equals, so an unchanged list skips the full
            // rebind. Otherwise the adapter takes this same list instance.
            if (vms.SequenceEqual(mAdapter.InternalItems)) return;
            mAdapter.InternalItems = vms;
            mAdapter.NotifyDataSetChanged();
        }
    }
}
