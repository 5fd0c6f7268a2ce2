/*
 * Shows the upload status of each route for one asset, with either a list or an empty-state
 * message. The presenter and adapter are created once in the constructor. OnResume asks the
 * presenter to repopulate, and the presenter answers through SetRouteStatuses, ShowEmptyState,
 * HideEmptyState and SetAssetName. Those callbacks use views found in OnViewCreated, and Android
 * calls OnResume after the view exists, so the fields are set by the time Populate reports back.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Viewholders;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    public class HierarchyStatusFragment
            : BaseFragment, IHierarchyStatusView
    {
        private readonly HierarchyStatusPresenter presenter;

        /// <summary>
        /// Created once per fragment instance, so the same adapter and its data are attached again
        /// if the view is recreated.
        /// </summary>
        private readonly RouteStatusAdapter routeStatusListAdapter;

        private TextView emptyStateLabel;
        private TextView informationText;
        private RecyclerView recyclerView;

        public HierarchyStatusFragment()
        {
            routeStatusListAdapter = new RouteStatusAdapter();

            presenter = new HierarchyStatusPresenter(this);

        }

        /// <summary>
        /// Populates again on every resume, so returning to this screen refreshes the statuses;
        /// async void means OnResume returns before the data arrives.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            await presenter.Populate();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.H02_hierarchy_status, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            informationText = view.FindViewById<TextView>(Resource.Id.info_hierarchy_status);
            informationText.Text = TK.Assets.HierarchyStatusInformation.Translate();

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview_plants);
            recyclerView.SetAdapter(routeStatusListAdapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(view.Context));

            emptyStateLabel = view.FindViewById<TextView>(Resource.Id.textview_header);
            // Stays hidden until the presenter reports that there is nothing to show.
            emptyStateLabel.Visibility = ViewStates.Gone;
        }


        public void SetAssetName(string assetName)
        {
            Title = assetName;
        }

        #region IHierarchyStatusView
        public void SetRouteStatuses(System.Collections.Generic.List<AdHocRouteStatus> statuses)
        {
            // Replaces the list reference and redraws every row, with no per-item diff.
            routeStatusListAdapter.RouteStatuses = statuses;
            routeStatusListAdapter.NotifyDataSetChanged();
        }

        public void ShowEmptyState(XString title, XString label)
        {
            var titleString = title.Translate();
            var labelString = label.Translate();

            // Builds HTML with the title as a heading followed by the label; for example, "No
            // routes" and "Try later" become "<h1>No routes</h1>Try later". The flag 0 selects
            // legacy parsing.
            emptyStateLabel.TextFormatted = HtmlCompat.FromHtml("<h1>" + titleString + "</h1>" + labelString, 0);
            emptyStateLabel.Visibility = ViewStates.Visible;

            // The empty state and the list are shown one at a time; HideEmptyState reverses all
            // three visibility changes.
            recyclerView.Visibility = ViewStates.Gone;
            informationText.Visibility = ViewStates.Gone;
        }

        public void HideEmptyState()
        {
            emptyStateLabel.Visibility = ViewStates.Gone;
            recyclerView.Visibility = ViewStates.Visible;
            informationText.Visibility = ViewStates.Visible;

        }
        #endregion
    }

    /// <summary>
    /// Backs the list with one RouteStatusCell per AdHocRouteStatus.
    /// </summary>
    public class RouteStatusAdapter
        : RecyclerView.Adapter
    {

        public System.Collections.Generic.List<AdHocRouteStatus> RouteStatuses { get; set; }
        /// <summary>
        /// A null list counts as zero items, so the RecyclerView shows nothing before the first
        /// SetRouteStatuses.
        /// </summary>
        public override int ItemCount => RouteStatuses?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Shows the formatted last-measurement time and a translated uploaded or not-uploaded
            // label for the status at this position.
            if (holder is RouteStatusCell cell)
            {
                cell.TextView.Text = DateTimeUtils.ToBrilaNorDateFormat(RouteStatuses[position].LastMeasurementTimestamp);
                cell.DetailTextView.Text = RouteStatuses[position].UploadComplete ? TK.Assets.AssetsRouteUploaded.Translate() : TK.Assets.AssetsRouteNotUploaded.Translate();
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new RouteStatusCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.H02_hierarchy_status_cell, parent, false));
        }
    }
}
