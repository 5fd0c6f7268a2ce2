/*
 * Shows RouteViewModel items in a RecyclerView as route rows, plus an optional last row holding a
 * rewalk-route button. That footer is a FooterViewModel kept at the end of the same items list.
 * DataSetChanged and the ShouldHideRewalkRouteButton setter both run
 * updateRewalkRouteButtonVisibility, which appends or removes it. Row taps and long taps are
 * dropped by RoutesViewHolder while the routes sync service reports a download. Then Clicked or
 * LongClicked check Clickable before raising OnClick or OnLongClick with the tapped route.
 */
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.TinyIoC;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.ViewModels.Routes;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static BrilaNor.XNative.Droid.Fragments.Routes.RoutesAdapter;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class RoutesAdapter : RecyclerView.Adapter, IUpdateRecyclerViewAdapter<RouteViewModel>
    {
        public event Func<RouteViewModel, Task> OnClick;
        public event Func<RouteViewModel, Task> OnLongClick;

        /// <summary>
        /// This is a plain delegate field, not an event, so assigning a handler replaces the one
        /// before it.
        /// </summary>
        public Action OnFooterClick;

        /// <summary>
        /// Read only when a footer holder is created, so a later change reaches the footer only
        /// once that row is created again.
        /// </summary>
        public string RewalkRouteButtonContentDescription
        {
            get;
            set;
        }

        private bool shouldHideRewalkRouteButton = false;

        /// <summary>
        /// Setting this at once adds or removes the footer item and rebinds the whole list.
        /// </summary>
        public bool ShouldHideRewalkRouteButton
        {
            get => shouldHideRewalkRouteButton;
            set
            {
                shouldHideRewalkRouteButton = value;
                updateRewalkRouteButtonVisibility();
            }
        }

        /// <summary>
        /// Gates taps, long taps and footer taps only; binding and the items list are not affected.
        /// </summary>
        public bool Clickable { get; set; } = true;

        private const int ROUTE_TYPE = 1;
        private const int FOOTER_TYPE = 2;

        private readonly List<RouteViewModel> items;

        public RoutesAdapter()
        {
            items = new List<RouteViewModel>();
        }

        public override int ItemCount => items?.Count ?? 0;

        public class RoutesViewHolder : RecyclerView.ViewHolder
        {
            public readonly TextView RouteName;
            public readonly TextView DueDate;
            public readonly View IsNew;
            public readonly ProgressBar ProgressBar;

            /// <summary>
            /// OnBindViewHolder sets 0.5 for disabled routes and 1 otherwise.
            /// </summary>
            public float Alpha
            {
                set
                {
                    RouteName.Alpha = value;
                    DueDate.Alpha = value;
                    IsNew.Alpha = value;
                    ProgressBar.Alpha = value;
                }
            }

            /// <summary>
            /// The sync service is resolved on each tap, so the download state is read at that
            /// moment. This check runs before Clickable is checked.
            /// </summary>
            private void ActionExecutor(Action<int> action, int param)
            {
                var isDownloading = CoreIocContainer.Resolve<IRoutesSyncService>().IsDownloading;
                if (isDownloading) return;

                action?.Invoke(param);
            }

            public RoutesViewHolder(View view, Action<int> clickListener, Action<int> longClickListener) : base(view)
            {
                RouteName = view.FindViewById<TextView>(Resource.Id.routeName);
                DueDate = view.FindViewById<TextView>(Resource.Id.routeDueDate);
                IsNew = view.FindViewById<View>(Resource.Id.routeNew);
                ProgressBar = view.FindViewById<ProgressBar>(Resource.Id.routeProgressBar);

                // Both listeners get LayoutPosition at event time, so a recycled holder reports
                // its current row.
                view.Click += (sender, e) => ActionExecutor(clickListener, LayoutPosition);

                view.LongClick += (sender, e) => ActionExecutor(longClickListener, LayoutPosition);
            }
        }

        private void Clicked(int position)
        {
            if (!Clickable) return;
            var route = ItemAtIndex(position);
            if (route != null)
                OnClick?.Invoke(route);
        }

        private void LongClicked(int position)
        {
            if (!Clickable) return;
            var route = ItemAtIndex(position);
            if (route != null)
                OnLongClick?.Invoke(route);
        }

        private void FooterClicked()
        {
            if (!Clickable) return;

            OnFooterClick?.Invoke();
        }

        public override int GetItemViewType(int position)
        {
            // Indexes items directly, so position must be in range. A FooterViewModel gets the
            // footer type only while the button is shown.
            if (!ShouldHideRewalkRouteButton && items[position] is FooterViewModel)
            {
                return FOOTER_TYPE;
            }
            return ROUTE_TYPE;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Footer holders fail this check, so the footer row gets no binding per position; its
            // text and description are set once in FooterViewHolder's constructor.
            if (holder is RoutesViewHolder viewHolder)
            {
                @RouteViewModel route = ItemAtIndex(position);
                if (route == null) return;

                viewHolder.RouteName.TextAndContentDescription(route.Name);
                viewHolder.DueDate.Text = $"{route.Status.Translate()} {route.DueDateText}";
                viewHolder.DueDate.SetTextColor(route.DueDateTextColor.ToNativeColor());
                // Progress is read as a fraction and the cast truncates: 0.42 becomes 42, 0.999
                // becomes 99.
                viewHolder.ProgressBar.Progress = (int)(route.Progress * 100);
                viewHolder.ItemView.ContentDescription = "routeList.row_route";
                viewHolder.IsNew.Visibility = route.IsNew ? ViewStates.Visible : ViewStates.Invisible;

                viewHolder.Alpha = route.Disabled ? 0.5f : 1;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // FOOTER_TYPE comes only from GetItemViewType; any other value builds a route row.
            if (viewType == FOOTER_TYPE)
            {
                var footerItemView = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_routes_footer, parent, false);
                return new FooterViewHolder(footerItemView, FooterClicked, RewalkRouteButtonContentDescription);
            }

            var itemView = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.row_routes, parent, false);
            return new RoutesViewHolder(itemView, Clicked, LongClicked);
        }

        /// <summary>
        /// Treats a FooterViewModel in last place as the footer. Example: 3 routes plus footer
        /// (Count 4) with hiding requested removes index 3. With 3 routes, no footer and showing
        /// requested, a footer is appended at index 3, and an empty list gets a footer as its only
        /// item. The other two combinations leave the list unchanged.
        /// </summary>
        private void updateRewalkRouteButtonVisibility()
        {
            int footerIndex = items.Count - 1;
            var isFooterAutoInserted = items.Count > 0 && items[footerIndex] is FooterViewModel;

            if (isFooterAutoInserted && shouldHideRewalkRouteButton)
            {
                items.RemoveAt(footerIndex);
                NotifyDataSetChanged();
                return;
            }

            if (!isFooterAutoInserted && !shouldHideRewalkRouteButton)
            {
                items.Insert(items.Count, new FooterViewModel());
                NotifyDataSetChanged();
            }
        }

        public void DataSetChanged(List<RouteViewModel> routeViewModels)
        {
            // Incoming lists are compared with the stored list including any footer. If the stored
            // list has a footer and the incoming one does not, the lengths differ, so the same
            // routes still cause a full rebuild.
            if (items.SequenceEqual(routeViewModels))
            {
                return;
            }
            items.Clear();
            items.AddRange(routeViewModels);
            // Must run after the routes are copied in, so the footer ends up last.
            updateRewalkRouteButtonVisibility();
            NotifyDataSetChanged();
        }

        private RouteViewModel ItemAtIndex(int index) => items?.ElementAtOrDefault(index);

        public void ItemDeleted(RouteViewModel vm)
        {
            // IndexOf and Remove both use Equals and act on the first match. Passing the index to
            // NotifyItemRemoved updates only that row.
            int index = items.IndexOf(vm);
            if (index == -1) return;
            items.Remove(vm);
            NotifyItemRemoved(index);
        }

        private class FooterViewHolder : RecyclerView.ViewHolder
        {
            private readonly Button rewalkRoutesButton;

            private readonly Action listener;

            public FooterViewHolder(View view, Action listener, string rewalkRouteButtonContentDescription) : base(view)
            {
                rewalkRoutesButton = view.FindViewById<Button>(Resource.Id.rewalkRoutesButton);
                rewalkRoutesButton.TextAndContentDescription(TK.Routes.RewalkRoute.Translate());
                rewalkRoutesButton.ContentDescription = rewalkRouteButtonContentDescription;

                this.listener = listener;
                rewalkRoutesButton.Click += RewalkRoutesButton_Click;
            }

            private void RewalkRoutesButton_Click(object sender, EventArgs e)
            {
                listener?.Invoke();
            }

            /// <summary>
            /// Unhooks the button's Click handler when disposed explicitly, before the base class
            /// releases the holder.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (rewalkRoutesButton != null)
                    {
                        rewalkRoutesButton.Click -= RewalkRoutesButton_Click;
                    }
                }

                base.Dispose(disposing);
            }
        }
    }
}
