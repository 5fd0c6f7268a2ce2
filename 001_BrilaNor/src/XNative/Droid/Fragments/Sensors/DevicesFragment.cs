/*
 * Lists Bluetooth devices found by DevicesPresenter and drives the UI around that list: the
 * scanning spinner, the header text, the empty state when Bluetooth is off, snackbars that open
 * system settings, and an alert banner. The fragment only reacts. OnCreateView builds the
 * presenter with location and permission helpers bound to this fragment. OnResume starts it,
 * OnStop stops scanning, and OnDestroyView cleans it up. List and scanning updates are posted to
 * the main thread, so the presenter may call them from any thread. A row tap reaches OnClick, is
 * turned into an adapter position, and goes to DeviceSelected. A successful connection then either
 * finishes the activity or clears the header, depending on FinishActivityOnDeviceConnected.
 */
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Text;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewModels;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using BrilaNor.Core.Interfaces;
using View = Android.Views.View;
using AndroidX.Core.App;

namespace BrilaNor.XNative.Droid.Fragments.Sensors
{
    /// <summary>
    /// Devices Fragment
    /// </summary>
    public class DevicesFragment : BaseFragment,
        IDevicesView, IPermissionView,
        IBannerView, IGlobalLocationView
    {
        /// <summary>
        /// Argument key read in OnCreateView. If Arguments is null or the key is absent, the
        /// presenter gets false.
        /// </summary>
        public const string IsInModal = "IsInModal";

        private RecyclerView recyclerView;
        private DevicesAdapter mAdapter;
        private RecyclerView.LayoutManager layoutManager;
        private DevicesPresenter presenter;
        private ProgressBar scanningSpinner;
        private TextView emptyStateText, headerLabelText;
        private AlertBanner alertBanner;
        /// <summary>
        /// When true, OnDeviceConnected closes the whole hosting activity instead of just clearing
        /// the header.
        /// </summary>
        public bool FinishActivityOnDeviceConnected { get; set; }

        /// <summary>
        /// Create view
        /// </summary>
        /// <param name="inflater"></param>
        /// <param name="container"></param>
        /// <param name="savedInstanceState"></param>
        /// <returns></returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // A new presenter is built on every OnCreateView. This fragment serves as the view and
            // as the owner of the location utility and both permission helpers.
            presenter = new DevicesPresenter(this, Arguments?.GetBoolean(IsInModal) ?? false, new GlobalLocationUtil(this), new LocationWhenInUsePermission(this), new BluetoothPermission(this));
            mAdapter = new DevicesAdapter(this);

            var view = inflater.Inflate(Resource.Layout.fragment_devices, container, false);

            Title = TK.Devices.DevicesTitle.Translate();
            emptyStateText = view.FindViewById<TextView>(Resource.Id.tv_empty_view);
            // The translated heading and body are embedded in HTML and parsed in legacy mode, so
            // the first string renders as a large heading above the second.
            emptyStateText.TextFormatted = HtmlCompat.FromHtml(
                $"<h1>{TK.Devices.NoBluetoothConnection.Translate()}</h1>{TK.Devices.EnableBluetoothToScan.Translate()}", HtmlCompat.FromHtmlModeLegacy);
            headerLabelText = view.FindViewById<TextView>(Resource.Id.textView);

            scanningSpinner = view.FindViewById<ProgressBar>(Resource.Id.deviceListSpinner);
            // Invisible keeps the spinner's layout space, so the header does not shift when
            // scanning toggles it.
            scanningSpinner.Visibility = ViewStates.Invisible;

            layoutManager = new LinearLayoutManager(container.Context);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            // Tells RecyclerView that data changes do not change its own size, which lets it skip
            // relayout of the parent.
            recyclerView.HasFixedSize = true;

            // use a linear layout manager
            recyclerView.SetLayoutManager(layoutManager);
            recyclerView.SetAdapter(mAdapter);

            var itemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical);
            // Replaces the decoration's default divider with the app's divider drawable.
            itemDecoration.Drawable = Context.GetDrawable(Resource.Drawable.divider);
            recyclerView.AddItemDecoration(itemDecoration);

            alertBanner = view.FindViewById<AlertBanner>(Resource.Id.alert_banner);

            return view;
        }

        /// <summary>
        /// On Resume
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            // Init runs on every resume, not once. It therefore runs again after the user returns
            // from a settings screen opened by one of the snackbars.
            presenter.Init();
        }

        /// <summary>
        /// On Destroy View
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Pairs with the presenter created in OnCreateView. The next OnCreateView builds a
            // fresh one.
            presenter.Cleanup();
        }

        #region IGlobalLocationView

        /// <summary>
        /// Is Gps Provider enabled
        /// </summary>
        /// <returns></returns>
        public bool IsGpsProviderEnabled()
        {
            // Returns false when the fragment is detached (Activity null) or no LocationManager is
            // available.
            var manager = Activity?.GetSystemService(Android.Content.Context.LocationService) as LocationManager;
            return manager != null && manager.IsProviderEnabled(LocationManager.GpsProvider);
        }

        /// <summary>
        /// Is Location enabled
        /// </summary>
        /// <returns></returns>
        public bool IsLocationEnabled()
        {
            // Same null handling as IsGpsProviderEnabled. This checks the overall location switch
            // rather than the GPS provider.
            var manager = Activity?.GetSystemService(Android.Content.Context.LocationService) as LocationManager;
            return manager != null && manager.IsLocationEnabled;
        }

        /// <summary>
        /// Show Need Location Permissions Snack Bar
        /// </summary>
        public void ShowNeedLocationPermissionsSnackBar()
        {
            // The action opens the system location settings. NewTask is required because the
            // intent is started from the application context, not an activity.
            ShowSnackBar(TK.Devices.LocationPermissionRequiredMessage.Translate(), TK.Devices.SystemSettings.Translate(), (view) =>
            {
                var intent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                intent.AddFlags(Android.Content.ActivityFlags.MatchExternal);
                Android.App.Application.Context.StartActivity(intent);
            });
        }
        #endregion

        /// <summary>
        /// On Stop
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            // Scanning stops whenever the fragment leaves the foreground. OnResume starts things
            // again through Init.
            presenter.StopScan();
        }

        /// <summary>
        /// On Click
        /// </summary>
        /// <param name="v"></param>
        public override async void OnClick(View v)
        {
            var holder = recyclerView.FindContainingViewHolder(v);
            // NoPosition means the row is no longer bound to the adapter, for example after a data
            // change that has not been laid out yet. Such taps are ignored.
            if (holder.BindingAdapterPosition == RecyclerView.NoPosition)
            {
                return;
            }
            await presenter.DeviceSelected(holder.BindingAdapterPosition);
        }

        #region Private Helpers
        
        /// <summary>
        /// Show Snack Bar 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="buttonText"></param>
        private void ShowSnackBar(string text, string buttonText, Action<View> action = null)
           {
             // Skips the snackbar when the fragment is detached, because Activity is used below.
             if (!IsAdded)
             {
                 return;
             }

             // The snackbar is anchored to the first child of the activity's content root, not to
             // this fragment's view.
             var snack = SnackbarExtensions.MakeWithLongDuration(
                     (Activity.FindViewById(Android.Resource.Id.Content) as ViewGroup).GetChildAt(0) as ViewGroup,
                     text);
             snack.SetAction(buttonText, action);
             // The action text uses the app's error color.
             snack.SetActionTextColor(ContextCompat.GetColor(Activity, Resource.Color.error));
             snack.Show();
        }

        /// <summary>
        /// Show bluetooth snackbar
        /// </summary>
        private void ShowBluetoothSnackBar()
        {
            ShowSnackBar(TK.Devices.EnableBluetoothToScan.Translate(), TK.Devices.EnableBluetooth.Translate(), (view) =>
            {
                StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionBluetoothSettings));
            });
        }

        /// <summary>
        /// The fragment is built on the calling thread, and navigation is posted to the main
        /// thread. If NavigationService is null, nothing happens.
        /// </summary>
        public void NavigateToDeviceInfo()
        {
            DeviceInfoFragment infoFragment = new DeviceInfoFragment();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                NavigationService?.NavigateTo(infoFragment, false);
            });
        }

        #endregion
        #region IDevicesView implementation

        /// <summary>
        /// Called when the sensor list is updated.
        /// </summary>
        /// <param name="sensorList"></param>
        public void OnDeviceListUpdated(List<DeviceViewModel> sensorList)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The adapter receives the whole new list on each update, not a diff.
                mAdapter.DataSetChanged(sensorList);
            });
        }

        /// <summary>
        /// Called by the <see cref="DevicesPresenter"/> when it has started or stopped scanning for devices.
        /// </summary>
        /// <param name="scanning"></param>
        public void OnScanning(bool scanning)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                scanningSpinner.Visibility = scanning ? ViewStates.Visible : ViewStates.Invisible;
                // When scanning stops the header switches to the connecting text. For example,
                // OnScanning(false) hides the spinner and shows Connecting.
                headerLabelText.Text = scanning ? TK.Devices.SearchingForDevices.Translate() : TK.Devices.Connecting.Translate();
            });
        }

        /// <summary>
        /// Called by the <see cref="DevicesPresenter"/> when the system detects that the device is ready for BLE.
        /// </summary>
        public void OnBluetoothEnabled()
        {
            // update the UI
            emptyStateText.Visibility = ViewStates.Gone;
            // Only the list's visibility is restored here. The spinner and header are left to
            // OnScanning.
            recyclerView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Called by the <see cref="DevicesPresenter"/> when the system detects that the 
        /// device is NOT BLE enabled
        /// </summary>
        public void OnBluetoothDisabled()
        {
            // update the UI
            emptyStateText.Visibility = ViewStates.Visible;
            scanningSpinner.Visibility = ViewStates.Invisible;
            recyclerView.Visibility = ViewStates.Invisible;
            // Clears the header so no stale scanning or connecting text stays next to the empty
            // state.
            headerLabelText.Text = "";
            ShowBluetoothSnackBar();
        }

        /// <summary>
        /// The title argument is not used; only the message is shown. The action opens this app's
        /// details page in system settings through a package: URI.
        /// </summary>
        public void OnShowPermissionDeniedAlert(XString title, XString message)
        {
            ShowSnackBar (message.Translate(), TK.Devices.SystemSettings.Translate(), (view) =>
            {
                StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                    Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            });
        }

        public Task OnShowRationaleForPermissionRequest(XString rationale)
        {
            // Returns the helper's task, so the caller can await the rationale before asking for
            // permission again.
            return PermissionViewHelper.ShowPermissionRationale(Activity, rationale);
        }

        /// <summary>
        /// Called by the <see cref="DevicesPresenter"/> when a device has been connected.
        /// </summary>
        public void OnDeviceConnected()
        {
            // When the activity is finished, the null-conditional turns a detached fragment into a
            // no-op.
            if (FinishActivityOnDeviceConnected)
            {
                Activity?.Finish();
            }
            else
            {
                headerLabelText.Text = string.Empty;
            }
        }

        public void ShowConnectionFailedAlert()
        {
            // Both guards keep the alert from being shown on a fragment that is detached or has no
            // context.
            if (!IsAdded)
            {
                return;
            }

            var context = Context;
            if (context is null)
            {
                return;
            }

            context.ShowAlert(TK.Devices.DeviceDisconnected, TK.ErrorOccurred, null, null, true);
        }

        /// <summary>
        /// Sets the accessibility description used as the list's automation id.
        /// </summary>
        public void SetAutomationIds(string sensorListId)
        {
            recyclerView.ContentDescription = sensorListId;
        }

        public void ShowBanner(BannerMessage message)
        {
            // The banner may be absent from the layout. Both banner methods then do nothing.
            alertBanner?.Show(message);
        }

        public void HideBanner()
        {
            alertBanner?.Hide();
        }

        #endregion
    }
}
