/*
 * Shows a list of RewalkableRouteViewModel items as RecyclerView rows, each with the route name
 * and a spinner while it loads. A row tap passes the row's current position to OnClick, which
 * looks up the item and raises RouteTemplateClick with its Id and Name. The owner replaces or
 * edits InternalItems directly and then calls the matching notify method.
 */
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.XNative.Droid.Extensions;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class RewalkRouteAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The adapter never changes this list; the hosting fragment swaps it or edits entries in
        /// it.
        /// </summary>
        internal List<RewalkableRouteViewModel> InternalItems = new List<RewalkableRouteViewModel>();
        public event Action<string, string> RouteTemplateClick;

        public override int ItemCount => InternalItems?.Count ?? 0;

        class RewalkRouteViewHolder : RecyclerView.ViewHolder
        {
            public readonly TextView RouteName;
            public readonly ProgressBar Spinner;

            public RewalkRouteViewHolder(View view, Action<int> listener) : base(view)
            {
                RouteName = view.FindViewById<TextView>(Resource.Id.routeName);
                Spinner = view.FindViewById<ProgressBar>(Resource.Id.spinner);

                // LayoutPosition is read when the tap happens, so a recycled holder reports the
                // row it currently shows.
                view.Click += (sender, e) => listener?.Invoke(LayoutPosition);
            }
        }

        private void OnClick(int position)
        {
            var vm = GetItemAtIndex(position);
            RouteTemplateClick?.Invoke(vm?.Id, vm?.Name);
        }

        /// <summary>
        /// ElementAtOrDefault returns null instead of throwing for an index outside the list, e.g.
        /// index 5 of a 3-item list.
        /// </summary>
        private RewalkableRouteViewModel GetItemAtIndex(int index) => InternalItems?.ElementAtOrDefault(index);

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is RewalkRouteViewHolder viewHolder && InternalItems != null)
            {
                @RewalkableRouteViewModel viewModel = GetItemAtIndex(position);
                if (viewModel == null) return;

                viewHolder.RouteName.TextAndContentDescription(viewModel.Name);
                // Invisible rather than Gone keeps the spinner's space, so the name does not shift
                // when loading ends.
                viewHolder.Spinner.Visibility = viewModel.Loading ? ViewStates.Visible : ViewStates.Invisible;
                viewHolder.ItemView.ContentDescription = "rewalkRoute.row_rewalkable_route";
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_rewalkable_route, parent, false);
            return new RewalkRouteViewHolder(itemView, OnClick);
        }
    }
}
