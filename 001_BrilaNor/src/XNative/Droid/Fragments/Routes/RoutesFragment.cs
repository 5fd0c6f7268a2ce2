/*
 * Shows the list of routes with Ongoing and Completed tabs, download and upload buttons, an alert
 * banner and a filter menu item, and acts as the view for a RouteListPresenter and a
 * DeveloperMessagePresenter. The presenter is built in the constructor with this fragment passed
 * in four roles. It drives the screen by calling the On... methods, which update the adapter,
 * tabs, buttons and dialogs. User actions travel the other way: adapter clicks, tab changes,
 * button clicks, the filter activity result and a fragment result all call into the presenter.
 * Listeners are connected and the list repopulated on every resume and disconnected on pause. The
 * list's scroll position is kept in a bundle field across view destruction, and upload callbacks
 * post their UI work to the main thread through MainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using AndroidX.Fragment.App;
using Google.Android.Material.Tabs;
using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using Foundation;
using static Android.Views.View;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.View;
using TabLayout = Google.Android.Material.Tabs.TabLayout;
using Color = Android.Graphics.Color;
using Microsoft.Maui.ApplicationModel;
namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    /// <summary>
    /// One instance serves every role the presenters need, which is why the same object is passed
    /// four times to RouteListPresenter and once to DeveloperMessagePresenter.
    /// </summary>
    public class RoutesFragment : BaseFragment, TabLayout.IOnTabSelectedListener, IRoutesView, IBannerView, IUploadView, IUploadControl, IDownloadRoutesView, IDeveloperMessageView, IMenuProvider, IFragmentResultListener
    {
        /// <summary>
        /// Created in the constructor rather than in OnCreateView, so the same adapter and its
        /// click handlers are reused when the view is destroyed and rebuilt.
        /// </summary>
        private RoutesAdapter mAdapter;
        private TextView emptyStateText;
        private RecyclerView recyclerView;
        private TabLayout.Tab ongoingTab, completedTab;
        private TabLayout tabs;
        private AlertBanner alertBanner;
        private CircularProgressAndroid downloadButton;
        private DotAnimatingTextView downloadButtonText;
        private CircularProgressAndroid uploadButton;
        private DotAnimatingTextView uploadButtonText;
        private View downloadButtonLayout, uploadButtonLayout;
        /// <summary>
        /// Readonly and created once per fragment object, so state such as SelectedTab outlives
        /// OnDestroyView and OnCreateView cycles and is used to restore the tab selection.
        /// </summary>
        private readonly RouteListPresenter presenter;
        private readonly DeveloperMessagePresenter developerMessagePresenter;

        //Save recyclerview scroll location
        private const string ScrollLocation = "scrollLocation";
        /// <summary>
        /// Written in OnDestroyView and read in OnViewCreated. As a plain field it carries the
        /// layout manager state only while this fragment object lives, for example while it sits on
        /// the back stack.
        /// </summary>
        private readonly Bundle scrollBundle = new Bundle();
        /// <summary>
        /// Chooses the outline or filled filter icon in OnCreateMenu. Starts true, so the outline
        /// icon shows until the presenter reports a filter through OnUpdateFilterStatus.
        /// </summary>
        private bool isFilterEmpty = true;

        /// <summary>
        /// Set by SetAutomationId and applied as the filter item's content description only when
        /// OnCreateMenu next runs.
        /// </summary>
        private string filterButtonId;
        /// <summary>
        /// Matched in OnActivityResult so that returning from FilterActivity triggers a repopulate.
        /// </summary>
        private const int FilterRequestCode = 1;

        /// <summary>
        /// Adapter events are wired once here. A row tap opens that route's functional locations, a
        /// long press asks the presenter to delete it, and the footer asks it to start a rewalk.
        /// </summary>
        public RoutesFragment()
        {
            presenter = new RouteListPresenter(this, this, this, this);
            developerMessagePresenter = new DeveloperMessagePresenter(this);
            mAdapter = new RoutesAdapter();
            mAdapter.OnClick += async vm => await presenter.ShowFunctionalLocations(vm);
            mAdapter.OnLongClick += async vm => await presenter.DeleteRoute(vm);
            mAdapter.OnFooterClick += () => presenter.RewalkRoute();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The parent fragment manager delivers results posted under this key to
            // OnFragmentResult while this fragment's lifecycle allows it. That handler marks the
            // presenter as force-completed.
            ParentFragmentManager.SetFragmentResultListener("ForceCompleteResultKey", this, this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_routes, container, false);

            Title = TK.Routes.RoutesTitle.Translate();
            downloadButton = view.FindViewById<CircularProgressAndroid>(Resource.Id.downloadButton);
            downloadButton.ButtonType = SyncButtonType.SyncButtonTypeDownload;
            // Both sync buttons send clicks to this fragment's OnClick override, which tells them
            // apart by reference.
            downloadButton.SetOnClickListener(this);
            downloadButtonText = view.FindViewById<DotAnimatingTextView>(Resource.Id.downloadButtonText);
            downloadButtonLayout = view.FindViewById<View>(Resource.Id.downloadButtonLayout);

            uploadButton = view.FindViewById<CircularProgressAndroid>(Resource.Id.uploadButton);
            uploadButton.ButtonType = SyncButtonType.SyncButtonTypeUpload;
            uploadButton.SetOnClickListener(this);
            uploadButtonText = view.FindViewById<DotAnimatingTextView>(Resource.Id.uploadButtonText);
            uploadButtonLayout = view.FindViewById<View>(Resource.Id.uploadButtonLayout);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            emptyStateText = view.FindViewById<TextView>(Resource.Id.emptyStateText);
            alertBanner = view.FindViewById<AlertBanner>(Resource.Id.alertBanner);

            // Tells the RecyclerView that adapter content changes do not change its own size, so
            // it can skip a full relayout on updates.
            recyclerView.HasFixedSize = true;

            RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(view.Context);
            recyclerView.SetLayoutManager(layoutManager);
            recyclerView.SetAdapter(mAdapter);

            // Tabs are created in code so their titles use translated strings. OnTabSelected later
            // compares against those same titles.
            tabs = (TabLayout)view.FindViewById(Resource.Id.tabview);
            ongoingTab = tabs.NewTab();
            ongoingTab.SetText(TK.Routes.OngoingTabTitle.Translate());
            tabs?.AddTab(ongoingTab);
            completedTab = tabs.NewTab();
            completedTab.SetText(TK.Routes.CompletedTabTitle.Translate());
            tabs?.AddTab(completedTab);

            // The initial selection comes from the presenter's remembered tab. It is made before
            // the listener is attached, so restoring the tab does not call SwitchToTab.
            if (presenter.SelectedTab == SelectedTab.Ongoing)
            {
                ongoingTab.Select();
            }
            else
            {
                completedTab.Select();
            }
            tabs?.AddOnTabSelectedListener(this);

            // Tied to this fragment's lifecycle with the Resumed state, so the filter menu is
            // present only while the fragment is resumed and is removed automatically afterwards.
            Activity?.AddMenuProvider(this, this, Lifecycle.State.Resumed);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // On first creation the bundle holds nothing, the pattern match fails and the list
            // starts at the top. After a back-stack return, the saved state restores the previous
            // scroll offset.
            if (scrollBundle.GetParcelable(ScrollLocation) is IParcelable savedRecyclerLayoutState)
            {
                recyclerView.GetLayoutManager().OnRestoreInstanceState(savedRecyclerLayoutState);
            }

            developerMessagePresenter.InitView();
        }

        public override void OnDestroyView()
        {
            // Captured before base.OnDestroyView while recyclerView still holds its layout
            // manager, so the next OnViewCreated can restore the position.
            scrollBundle?.PutParcelable(ScrollLocation, recyclerView.GetLayoutManager().OnSaveInstanceState());

            base.OnDestroyView();
        }

        /// <summary>
        /// Pairs with OnPause. Listeners are connected before InitView and the awaited Populate,
        /// and are disconnected when the fragment pauses. Being async void, the caller does not
        /// wait for Populate to finish.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            presenter.ConnectListeners();
            presenter.InitView();

            await presenter.Populate();
        }

        public override void OnPause()
        {
            base.OnPause();

            presenter.DisconnectListeners();
        }

        /// <summary>
        /// Runs again each time OnUpdateFilterStatus invalidates the menu, which is how the icon
        /// switches between outline and filled.
        /// </summary>
        public void OnCreateMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.routes_menu, menu);
            var drawableId = isFilterEmpty ? Resource.Drawable.filter_button : Resource.Drawable.filter_button_filled;
            var menuItem = menu.FindItem(Resource.Id.action_filter);
            menuItem.SetIcon(drawableId);
            menuItem.SetContentDescription(filterButtonId);
        }

        /// <summary>
        /// Returns false for other items, or when the fragment is detached, so other menu handlers
        /// still get them. The filter result is handled in OnActivityResult through
        /// FilterRequestCode.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (IsAdded == false || Activity == null || item.ItemId != Resource.Id.action_filter)
            {
                return false;
            }

            // The using declaration disposes the managed Intent wrapper when the method ends,
            // after StartActivityForResult has handed the intent off.
            using var filterIntent = new Intent(Activity, typeof(FilterActivity));
            StartActivityForResult(filterIntent, FilterRequestCode);

            return true;
        }

        /// <summary>
        /// Messages are translated and joined with a blank line between them, so "A" and "B" become
        /// "A\n\nB". Nothing is shown when the fragment has no Context.
        /// </summary>
        public void ShowAlertDialogIfViewIsVisible(XString title, params XString[] messages)
        {
            if (Context is not Context context)
                return;

            context.ShowAlert(title.Translate(), string.Join("\n\n", messages.Select(m => m.Translate())));
        }

        /// <summary>
        /// Upload is ignored only in the Disabled state, while download reacts only in the Initial
        /// state. If no one has assigned OnUploadClicked, the null-conditional invoke does nothing.
        /// </summary>
        public override async void OnClick(View v)
        {
            if (v.Equals(uploadButton))
            {
                if (uploadButton.ButtonState == SyncButtonState.SyncButtonStateDisabled)
                    return;

                OnUploadClicked?.Invoke();
            }
            else if (v.Equals(downloadButton))
            {
                if (downloadButton.ButtonState != SyncButtonState.SyncButtonStateInitial)
                    return;

                await presenter.Download();
            }
        }

        /// <summary>
        /// Works out the tab by comparing its text with the translated Ongoing title. Any other tab
        /// is treated as Completed.
        /// </summary>
        public async void OnTabSelected(TabLayout.Tab tab)
        {
            var ongoingTitle = TK.Routes.OngoingTabTitle.Translate();
            var selectedTab = tab.Text == ongoingTitle ? SelectedTab.Ongoing : SelectedTab.Completed;

            await presenter.SwitchToTab(selectedTab);
        }

        public void OnTabReselected(TabLayout.Tab tab) { }

        public void OnTabUnselected(TabLayout.Tab tab) { }

        /// <summary>
        /// Detaching the listener while selecting keeps a presenter-driven change from echoing back
        /// into OnTabSelected and SwitchToTab. Select runs only when the tab is not already at the
        /// selected position.
        /// </summary>
        private void SelectTabWithoutListener(SelectedTab tab)
        {
            tabs?.RemoveOnTabSelectedListener(this);

            if (tab == SelectedTab.Ongoing && tabs.SelectedTabPosition != ongoingTab.Position)
            {
                ongoingTab.Select();
            }
            else if (tab == SelectedTab.Completed && tabs.SelectedTabPosition != completedTab.Position)
            {
                completedTab.Select();
            }

            tabs?.AddOnTabSelectedListener(this);
        }

        /// <summary>
        /// Repopulates for any result from the filter activity, whatever resultCode it returns, so
        /// cancelling also refreshes the list.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == FilterRequestCode)
            {
                await presenter.Populate();
            }
        }

        #region IRoutesView

        /// <summary>
        /// ToList hands the adapter its own copy, so later changes to the presenter's list do not
        /// alter the adapter's data behind its back.
        /// </summary>
        public void OnUpdateAllRoutes(List<RouteViewModel> routeViewModels)
        {
            var routes = routeViewModels.ToList();
            mAdapter.DataSetChanged(routes);
        }

        public void OnScrollToRoute(RouteViewModel vm)
        { }

        /// <summary>
        /// Skipped when detached, because the layouts would not be attached to a live screen. Gone
        /// also removes the layouts from the layout pass instead of only hiding them.
        /// </summary>
        public void OnSetDownloadAndUploadButtonsVisible(bool isVisible)
        {
            if (IsAdded == false)
                return;

            var viewVisibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
            downloadButtonLayout.Visibility = viewVisibility;
            uploadButtonLayout.Visibility = viewVisibility;
        }

        public void OnSetRewalkRouteButtonVisible(bool isVisible)
        {
            // The adapter stores the inverse flag, so a visible button means
            // ShouldHideRewalkRouteButton is false.
            mAdapter.ShouldHideRewalkRouteButton = !isVisible;
        }

        public void OnDeleteRoute(RouteViewModel vm)
        {
            mAdapter.ItemDeleted(vm);
        }

        /// <summary>
        /// Returns true only when the positive button is chosen. The title text doubles as the
        /// positive button's label, and a detached fragment returns false, which counts as not
        /// confirmed.
        /// </summary>
        public async Task<bool> OnDeleteRouteConfirmation(XString title, XString message)
        {
            if (IsAdded == false || Context == null)
                return false;

            var alertResult = await Context.ShowAlertWithResult(title.Translate(), message.Translate(), TK.CancelButtonTitle.Translate(), title.Translate());
            return alertResult == (int)DialogButtonType.Positive;
        }

        public void OnIncompleteRouteAlert(string routeName)
        {
            if (IsAdded == false || Context == null)
                return;

            Context.ShowAlert(TK.Routes.IncompleteRoute.Translate(), TK.Routes.IncompleteRouteMessage(routeName).Translate());
        }

        /// <summary>
        /// InvalidateMenu makes OnCreateMenu run again, so the icon reflects the new isFilterEmpty
        /// value.
        /// </summary>
        public void OnUpdateFilterStatus(bool isEmpty)
        {
            isFilterEmpty = isEmpty;

            Activity?.InvalidateMenu();
        }

        /// <summary>
        /// A null header or null text hides the empty-state view. Otherwise the header is wrapped
        /// in an h1 tag, the body is appended, and the result is parsed as legacy-mode HTML into
        /// styled text.
        /// </summary>
        public void OnUpdateEmptyState(XString header, XString text)
        {
            if (header == null || text == null)
            {
                emptyStateText.Visibility = ViewStates.Gone;
                return;
            }

            var emptyText = $"<h1'>{header.Translate()}</h1>" +
                            text.Translate();

            emptyStateText.TextFormatted = HtmlCompat.FromHtml(emptyText, HtmlCompat.FromHtmlModeLegacy);
            emptyStateText.Visibility = ViewStates.Visible;
        }

        public void OnShowAlert(XString title, XString message)
        {
            if (Context is not Context context)
                return;

            context.ShowAlert(title, message);
        }

        public void OnRewalkRoute()
        {
            var fragment = new RewalkRouteFragment();
            NavigationService.NavigateTo(fragment);
        }

        public void OnShowFunctionalLocations(Route route)
        {
            // Navigates to the functional-location list for this route, passing only its id and
            // name.
            var fragment = FLFragment.CreateFragment(route.Id, route.Name);
            NavigationService.NavigateTo(fragment);
        }

        #endregion

        #region IDownloadedRoutesView

        /// <summary>
        /// Guarded on IsAdded because the tabs belong to the view. Goes through
        /// SelectTabWithoutListener so the presenter is not notified of a change it requested
        /// itself.
        /// </summary>
        public void OnUpdateSelectedTab(SelectedTab tab)
        {
            if (IsAdded == false)
                return;

            SelectTabWithoutListener(tab);
        }

        /// <summary>
        /// Enables or disables both tab views, the adapter rows and both sync buttons together.
        /// </summary>
        public void OnSetUserInteractionEnabled(bool enabled)
        {
            ongoingTab.View.Clickable = enabled;
            completedTab.View.Clickable = enabled;
            mAdapter.Clickable = enabled;
            downloadButton.Enabled = enabled;
            uploadButton.Enabled = enabled;
        }

        #endregion

        #region AutomationProperties

        /// <summary>
        /// Content descriptions are applied straight to existing views. The filter id waits for the
        /// next OnCreateMenu, and NotifyDataSetChanged rebinds rows so the rewalk button picks up
        /// its new description.
        /// </summary>
        public void SetAutomationId(string filterButtonId, string emptyViewTextId, string rewalkRouteButtonId, string downloadButtonId, string uploadButtonId, string ongoingTabId, string completedTabId)
        {
            this.filterButtonId = filterButtonId;
            emptyStateText.ContentDescription = emptyViewTextId;
            mAdapter.RewalkRouteButtonContentDescription = rewalkRouteButtonId;
            downloadButton.ContentDescription = downloadButtonId;
            uploadButton.ContentDescription = uploadButtonId;
            ongoingTab.SetContentDescription(ongoingTabId);
            completedTab.SetContentDescription(completedTabId);

            mAdapter.NotifyDataSetChanged();
        }

        #endregion

        #region IDownloadRoutesView

        public void OnDownloadTextUpdated(XString text)
        {
            downloadButtonText.MainText.TextAndContentDescription(text.Translate());
        }

        /// <summary>
        /// Animated updates move the ring to the new value gradually, while non-animated ones jump
        /// there. The null-conditional skips both when the view was never built.
        /// </summary>
        public void OnDownloadProgressUpdated(double progress, bool animated)
        {
            if (animated)
            {
                downloadButton?.AnimateTo(progress);
            }
            else
            {
                downloadButton?.SetProgress(progress);
            }
        }

        /// <summary>
        /// The caption is enabled only in the Initial or Completed state, and its dots animate only
        /// while InProgress, so every other state stops the animation.
        /// </summary>
        public void OnDownloadStateUpdated(SyncButtonState state)
        {
            downloadButton.ButtonState = state;
            downloadButtonText.SetEnabledState(state == SyncButtonState.SyncButtonStateInitial || state == SyncButtonState.SyncButtonStateCompleted);
            if (state == SyncButtonState.SyncButtonStateInProgress)
            {
                downloadButtonText.StartDotAnimation();
            }
            else
            {
                downloadButtonText.StopDotAnimation();
            }
        }

        #endregion

        #region IUploadControl

        /// <summary>
        /// Set by the upload component using this fragment as IUploadControl, and invoked from
        /// OnClick when the upload button is not disabled.
        /// </summary>
        public Func<Task<bool>> OnUploadClicked { get; set; }

        #endregion

        #region IUploadView

        /// <summary>
        /// IsAdded and Context are checked inside the posted action, because the fragment may
        /// detach between posting and running. The same pattern is used by the other upload alerts.
        /// </summary>
        public void OnUploadAlertNotLoggedIn()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (IsAdded == false || Context == null)
                    return;

                Context.ShowAlert(TK.LoginExpiredTitle.Translate(), TK.LoginExpiredMessage.Translate(), TK.OKButtonTitle.Translate());
            });
        }

        public void OnUploadAlertNoInternet()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (IsAdded == false || Context == null)
                    return;

                Context.ShowAlert(TK.NoNetworkConnectionTitle.Translate(), TK.Routes.MustHaveInternetAccessToSync.Translate(), TK.OKButtonTitle.Translate());
            });
        }

        public void OnUploadAlertRoutesSyncing()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (IsAdded == false || Context == null)
                    return;

                Context.ShowAlert(TK.Routes.WaitUntilRoutesDownloadCompletedTitle.Translate(), TK.Routes.WaitUntilRoutesDownloadCompletedMessage.Translate(), TK.OKButtonTitle.Translate());
            });
        }

        public void OnUploadAlertNothingToSync()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (IsAdded == false || Context == null)
                    return;

                Context.ShowAlert(TK.Routes.NoMeasurements.Translate(), TK.Routes.NothingToSync.Translate(), TK.OKButtonTitle.Translate());
            });
        }

        /// <summary>
        /// Both branches post to the main thread, because upload progress can be reported from
        /// other threads.
        /// </summary>
        public void OnUploadSetProgress(double percent, bool animated)
        {
            if (animated)
            {

                MainThread.BeginInvokeOnMainThread(() => { uploadButton.AnimateTo(percent); });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => { uploadButton.SetProgress(percent); });
            }
        }

        public void OnUploadSetStatusText(XString status)
        {
            MainThread.BeginInvokeOnMainThread(() => { uploadButtonText.MainText.TextAndContentDescription(status.Translate()); });
        }

        public void OnUploadSetUploadButtonState(SyncButtonState state)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                uploadButton.ButtonState = state;
                uploadButtonText.SetEnabledState(state == SyncButtonState.SyncButtonStateInitial || state == SyncButtonState.SyncButtonStateCompleted);

                if (state == SyncButtonState.SyncButtonStateInProgress)
                {
                    uploadButtonText.StartDotAnimation();
                }
                else
                {
                    uploadButtonText.StopDotAnimation();
                }
            });
        }

        /// <summary>
        /// Only Context is checked here, so the alert can still be shown while a Context exists
        /// even if other fragment state has changed.
        /// </summary>
        public void OnUploadShowUploadFinishedWithErrors(XString title, XString message)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (Context == null)
                    return;

                Context.ShowAlert(title.Translate(), message.Translate(), TK.OKButtonTitle.Translate());
            });
        }

        /// <summary>
        /// The returned task completes after the main-thread call, including the awaited
        /// ShowOKAlert, has finished. A non-null extraMessage is appended after a blank line.
        /// </summary>
        public async Task OnUploadMeasurementsFailed(XString title, XString message, XString extraMessage)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (Context == null)
                    return;

                var messageString = message.Translate();
                if (extraMessage != null)
                {
                    messageString += $"\n\n{extraMessage.Translate()}";
                }

                await Context.ShowOKAlert(title.Translate(), messageString);
            });
        }

        #endregion

        #region IDeveloperMessageView

        /// <summary>
        /// Calls onDismiss whether or not a Context was available to show the alert.
        /// </summary>
        public void ShowDeveloperMessage(string title, string message, Action onDismiss)
        {
            if (Context is Context ctx)
            {
                ctx.ShowAlert(title, message);
            }

            onDismiss();
        }

        #endregion

        #region IBannerView

        public void ShowBanner(BannerMessage message)
        {
            // Null-conditional so banner calls before the view exists or after it is gone do
            // nothing.
            alertBanner?.Show(message);
        }

        public void HideBanner()
        {
            alertBanner?.Hide();
        }

        #endregion

        #region IFragmentResultListener

        /// <summary>
        /// Any result under the registered key marks the presenter as force-completed. The key and
        /// bundle contents are not read.
        /// </summary>
        public void OnFragmentResult(string key, Bundle bundle)
        {
            presenter.IsForceCompleted = true;
        }

        #endregion
    }
}
