/*
 * Shows the functional locations of one route and passes user actions to FLSelectionListPresenter,
 * which calls back through the view, permission and camera interfaces. CreateFragment stores the
 * route id and name in the arguments, and OnCreateView reads them to build the presenter, list,
 * upload button and overflow menu. Presenter listeners and adapter tap handlers are attached in
 * OnResume and removed in OnPause, so they are live only while resumed. A row tap saves the list's
 * scroll state, which the next OnResume restores after reloading. A forced completion goes to the
 * parent fragment manager as a fragment result.
 */
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.Extensions;
using Android.OS;
using AndroidX.Lifecycle;
using AndroidX.Core.View;

namespace BrilaNor.XNative.Droid.Fragments.Routes;

    public class FLFragment : BaseFragment,
                              IFunctionalLocationsView,
                              IPermissionView,
                              ICameraAvailabilityCheck,
                              IMenuProvider
    {
    /// <summary>
    /// Result key posted by DidForceComplete; a listener on the ParentFragmentManager receives it
    /// with an empty bundle.
    /// </summary>
    public const string ForceCompleteResultKey = "ForceCompleteResultKey";
    /// <summary>
    /// Route data travels in the arguments bundle so OnCreateView can read it back, including when
    /// the system recreates the fragment.
    /// </summary>
    public static FLFragment CreateFragment(string routeId, string routeName)
    {
        var frag = new FLFragment();
        var args = new Bundle();
        args.PutString("routeId", routeId);
        args.PutString("routeName", routeName);
        frag.Arguments = args;
        return frag;
    }

    #region Properties
    private FLSelectionListPresenter presenter;
    private View flLayout;
    private FLAdapter mAdapter;
    private Button syncButton;
    private RecyclerView recyclerView;
    /// <summary>
    /// Layout manager scroll state captured on a row tap and reapplied in OnResume, so the list
    /// returns to the same place.
    /// </summary>
    private IParcelable recyclerViewState;

    /// <summary>
    /// Content description for the overflow menu item, stored by SetAutomationIds and applied when
    /// the menu is created.
    /// </summary>
    string moreButtonId;
    #endregion

    #region Life Cycle
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        mAdapter = new FLAdapter();
        string routeId = Arguments.GetString("routeId");
        string routeName = Arguments.GetString("routeName");
        presenter = new FLSelectionListPresenter(this, routeId, routeName);
        flLayout = inflater.Inflate(Resource.Layout.FunctionalLocationFragment, container, false);
        recyclerView = flLayout.FindViewById<RecyclerView>(Resource.Id.fl_list);
        recyclerView.HasFixedSize = true;
        var mLayoutManager = new LinearLayoutManager(flLayout.Context);
        recyclerView.SetLayoutManager(mLayoutManager);
        recyclerView.SetAdapter(mAdapter);
        syncButton = flLayout.FindViewById<Button>(Resource.Id.upload_button);
        syncButton.Click += (sender, args) => presenter.PerformUpload();
        // Tied to this fragment's lifecycle at the Resumed state, so the menu appears only while
        // the fragment is resumed.
        Activity?.AddMenuProvider(this, this, Lifecycle.State.Resumed);
        Title = presenter.Title;
        presenter.InitView();
        return flLayout;
    }

    public override async void OnResume()
    {
        base.OnResume();
        presenter.ConnectListeners();
        // The load is awaited before any handlers are attached. If the fragment was paused
        // meanwhile, OnPause has already run, and attaching now would leave handlers live on a
        // paused screen.
        await presenter.LoadFunctionalLocations();
        if (!IsResumed)
        {
            return;
        }
        // Removing before adding keeps a single subscription of each handler, however often
        // OnResume runs.
        mAdapter.OnSelectAtIndex -= OnClick;
        mAdapter.ScanAssetQRCodeTapped -= OnScanAssetQRCodeTapped;
        mAdapter.OnSelectAtIndex += OnClick;
        mAdapter.ScanAssetQRCodeTapped += OnScanAssetQRCodeTapped;

        if (recyclerViewState != null)
        {
            // Restoring the scroll position
            recyclerView.GetLayoutManager().OnRestoreInstanceState(recyclerViewState);
        }
    }

    public override void OnPause()
    {
        base.OnPause();
        presenter.DisconnectListeners();
        mAdapter.OnSelectAtIndex -= OnClick;
        mAdapter.ScanAssetQRCodeTapped -= OnScanAssetQRCodeTapped;
    }
    #endregion

    #region Menu Item
    public void OnCreateMenu(IMenu menu, MenuInflater inflater)
    {
        inflater.Inflate(Resource.Menu.context_menu, menu);
        menu.FindItem(Resource.Id.overview_more_vert).SetContentDescription(moreButtonId);
    }

    public bool OnMenuItemSelected(IMenuItem item)
    {
        // Only the overflow item is handled here. Returning false leaves every other item to other
        // menu providers or the activity.
        if (!IsAdded || item.ItemId != Resource.Id.overview_more_vert)
        {
            return false;
        }

        // The presenter supplies the option texts and awaits the picked index from this callback.
        // Here -1 stands for "no dialog shown", because the fragment has no Context.
        presenter.DisplayMoreMenu(async options =>
        {
            if (Context is null)
                return -1;
            return await Context.ShowOptionsDialog(options.Select(x => x.Translate()).ToArray());
        });
        return true;

    }
    #endregion

    #region List Handling

    private void OnClick(int itemPosition)
    {
        // Saved before the presenter reacts, so the position is kept for OnResume if the tap leads
        // away from this list.
        recyclerViewState = recyclerView.GetLayoutManager().OnSaveInstanceState(); // Saving the scroll position
        presenter.FunctionalLocationTapped(itemPosition);
    }

    private void OnScanAssetQRCodeTapped()
    {
        presenter.ScanAssetQRCodeTapped();
    }

    public void OnSetSyncButtonVisible(bool visible)
    {
        syncButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
    }

    public void OnFunctionalLocationsUpdated(List<FunctionalLocationViewModel> vms)
    {
        mAdapter.DataSetChanged(vms);
    }

    #endregion

    #region IFunctionalLocationView
    public void OnNavigateBack()
    {
        NavigationService.NavigateBack();
    }

    public async Task<bool> OnDisplayCancellableAlert(XString title, XString message, XString action)
    {
        if (Context is null)
        {
            return false;
        }
        // True only when the alert returns -1, with Cancel as one button title and the given
        // action as the other. Without a Context the result is false.
        return 
            -1 == await Context.ShowAlertWithResult(
                title.Translate(), 
                message.Translate(),
                TK.CancelButtonTitle.Translate(),
                action.Translate());
    }

    public void OnNavigateToFunctionalLocation()
    {
        NavigationService?.NavigateTo(new AssetAndPointsFragment(), false);
    }

    public void OnDisplayError(XString title, XString message)
    {
        if(Context is null)
        {
            return;
        }
        Context.ShowAlert(title, message);
    }

    public void BeginScanningQRCode()
    {
        if(!IsAdded || Activity is null)
        {
            return;
        }
        StartActivity(new Intent(Activity, typeof(QRScannerActivity)));
    }

    public void NavigateToAsset()
    {
        // Requires a MainActivity host. The asset screen is pushed through this fragment's
        // navigation first, then the points activity is launched.
        var activity = Activity as MainActivity;
        if(!IsAdded || activity is null)
        {
            return;
        }
        OnNavigateToFunctionalLocation();
        activity.LaunchPointsActivity();
    }

    public void OnUpdateFunctionalLocation(FunctionalLocationViewModel vm)
    {
    }

    #endregion

    #region IPermissionView

    public Task OnShowRationaleForPermissionRequest(XString rationale)
    {
        if(Activity is null)
        {
            return Task.CompletedTask;
        }
        return PermissionViewHelper.ShowPermissionRationale(Activity, rationale);
    }

    public void OnShowPermissionDeniedAlert(XString title, XString message)
    {
        if(Activity is null)
        {
            return;
        }
        Activity.ShowAlert(title, message);
    }
    #endregion

    #region ICameraAvailabilityCheck
    public bool IsCameraAvailable()
    {
        return Activity?.PackageManager.HasSystemFeature(PackageManager.FeatureCameraAny) ?? false;
    }

    public void ShowNoCameraAvailableAlert()
    {
        if(Activity is null)
        {
            return;
        }

        Activity.ShowAlert(TK.Unsorted.CameraUnavailable);
    }
    #endregion

    /// <summary>
    /// Sets content descriptions used as automation ids. The menu id is only stored here, because
    /// OnCreateMenu reads it when it builds the menu item.
    /// </summary>
    public void SetAutomationIds(string uploadButtonId, string moreButtonId, string functionalLocationListId)
    {
        syncButton.ContentDescription = uploadButtonId;
        this.moreButtonId = moreButtonId;
        recyclerView.ContentDescription = functionalLocationListId;
    }

    public void DidForceComplete(string routeId)
    {
        var bundle = new Bundle();
        // Only the key carries meaning; the posted bundle is empty.
        ParentFragmentManager.SetFragmentResult(ForceCompleteResultKey, bundle);
    }
}
