/*
 * Lists the assets under one location, whose id comes from the "flocId" fragment argument, and has
 * a search box and an empty-state message. The presenter drives it through IHierarchyAssetsView.
 * Resume initialises the view, connects listeners and populates, and pause disconnects the
 * listeners. Each change to the search text goes to the presenter, while submitting only hides the
 * keyboard. A tapped asset id goes to the presenter, which calls ShowAssetDetails to push
 * HierarchyAssetFragment. The scroll position is kept in a field bundle across view recreation.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Core.Text;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Viewholders;
using View = Android.Views.View;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    public class HierarchyAssetsFragment : BaseFragment, IHierarchyAssetsView, IActivityResultCallback, SearchView.IOnQueryTextListener
    {
        private HierarchyAssetsAdapter adapter;
        private RecyclerView recyclerView;
        private HierarchyAssetsPresenter presenter;
        /// <summary>
        /// Lives on the fragment instance rather than the view, so a scroll position saved in
        /// OnDestroyView is still there when a new view is created.
        /// </summary>
        private readonly Bundle scrollBundle = new Bundle();
        private const string ScrollLocation = "scrollLocation";
        private SearchView searchView;
        private TextView emptyStateLabel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_hierarchy_assets, container, false);
            // Arguments must be set before the fragment is shown; the presenter is rebuilt with
            // this id each time the view is created.
            var flocId = Arguments.GetString("flocId");
            presenter = new HierarchyAssetsPresenter(this, flocId);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            var layoutManager = new LinearLayoutManager(view.Context);
            recyclerView.SetLayoutManager(layoutManager);
            adapter = new HierarchyAssetsAdapter();
            recyclerView.SetAdapter(adapter);
            adapter.OnAssetClicked = new System.Action<string>(assetId => presenter.AssetTapped(assetId));
            searchView = view.FindViewById<SearchView>(Resource.Id.search_view);
            searchView.SetQueryHint(TK.Assets.FindAsset.Translate());
            searchView.SetOnQueryTextListener(this);
            emptyStateLabel = view.FindViewById<TextView>(Resource.Id.empty_state_label);
            emptyStateLabel.Visibility = ViewStates.Gone;
            this.Title = TK.Assets.AssetsTitle.Translate();

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // On the first view the bundle holds nothing, the pattern match fails and no scroll
            // state is restored.
            if (scrollBundle.GetParcelable(ScrollLocation) is IParcelable locationState)
            {
                recyclerView.GetLayoutManager().OnRestoreInstanceState(locationState);
            }
        }

        public override void OnDestroyView()
        {
            // The layout manager state is captured before base.OnDestroyView, while the
            // RecyclerView still exists.
            scrollBundle.PutParcelable(ScrollLocation, recyclerView.GetLayoutManager().OnSaveInstanceState());
            base.OnDestroyView();
        }

        public override async void OnResume()
        {
            base.OnResume();
            // Runs on every resume, in this order; the listeners connected here are disconnected
            // again in OnPause, so the two stay paired.
            presenter.InitView();
            presenter.ConnectListeners();
            await presenter.Populate();
        }

        public override void OnPause()
        {
            base.OnPause();
            presenter.DisconnectListeners();
        }

        public void SetAssets(List<HierarchyAssetViewModel> assets)
        {
            adapter.DataSetChanged(assets);
        }

        public void SetSearchText(string searchText)
        {
            searchView.SetQuery(searchText, false);
        }

        /// <summary>
        /// The translated title is wrapped in an h1 and followed by the label, then parsed as
        /// legacy-mode HTML for the label's formatted text.
        /// </summary>
        public void ShowEmptyState(XString title, XString label, bool hideSearchBox)
        {
            var translatedTitle = title.Translate();
            var translatedLabel = label.Translate();
            emptyStateLabel.TextFormatted = HtmlCompat.FromHtml("<h1>" + translatedTitle + "</h1>" + translatedLabel,
                HtmlCompat.FromHtmlModeLegacy);
            emptyStateLabel.Visibility = ViewStates.Visible;
            recyclerView.Visibility = ViewStates.Gone;
            // The search box is hidden only when asked, but HideEmptyState always shows it again.
            if (hideSearchBox) searchView.Visibility = ViewStates.Gone;
        }

        public void HideEmptyState()
        {
            emptyStateLabel.Visibility = ViewStates.Gone;
            recyclerView.Visibility = ViewStates.Visible;
            searchView.Visibility = ViewStates.Visible;
        }

        public void ShowAssetDetails()
        {
            var fragment = new HierarchyAssetFragment();
            NavigationService.NavigateTo(fragment, false);
        }

        /// <summary>
        /// Returning true marks the change as handled here; the presenter receives every keystroke.
        /// </summary>
        public bool OnQueryTextChange(string newText)
        {
            presenter.SearchTextChanged(newText);
            return true;
        }

        /// <summary>
        /// Submitting only hides the keyboard, because the list is already filtered while the user
        /// types.
        /// </summary>
        public bool OnQueryTextSubmit(string query)
        {
            HideKeyboard(searchView);

            return true;
        }

        public void OnActivityResult(Java.Lang.Object p0)
        {
        }

        public void SetAutomationIds(string emptyStateTextId)
        {
            emptyStateLabel.ContentDescription = emptyStateTextId;
        }
    }
}
