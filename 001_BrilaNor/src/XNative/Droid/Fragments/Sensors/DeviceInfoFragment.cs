/*
 * Shows details and settings of the connected sensor, switching between a loading view, a
 * connected layout with a sectioned list, and a disconnected message. A DeviceInfoPresenter
 * created in the constructor pushes state in through the IDeviceInfoView callbacks, most of which
 * marshal onto the UI thread. The DeviceInfoAdapter reports row edits back through the
 * IDeviceInfoAdapter methods, which forward them to the presenter. The presenter is initialised in
 * OnResume, after the views exist, and cleaned up in OnDestroyView. The screen also offers
 * disconnecting the device, starting an over-the-air firmware update, and opening or installing a
 * companion app found by package name.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Fragments.Devices.DeviceInfo.DeviceDebug;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments.Sensors.SensorInfo;
using BrilaNor.XNative.Droid.Fragments.Sensors.SensorInfo.SensorOta;

namespace BrilaNor.XNative.Droid.Fragments.Sensors
{
    public class DeviceInfoFragment : BaseFragment, IDeviceInfoView, IDeviceInfoAdapter
    {
        /// <summary>
        /// Package name used both to test whether the companion app is installed and to build its
        /// store links.
        /// </summary>
        private const string QUICK_COLLECT_PACKAGE = "com.calnora.quickcollect";

        /// <summary>
        /// Built in the constructor, before OnCreateView, so its view callbacks only find real
        /// views once Init has been started from OnResume.
        /// </summary>
        private readonly DeviceInfoPresenter deviceInfoPresenter;
        /// <summary>
        /// Kept from OnCreateView as the anchor for the long-duration messages in OnBatteryLow and
        /// OnInvalidGreaseDensity.
        /// </summary>
        private ViewGroup container;
        private RelativeLayout loadingView;
        private RecyclerView recyclerView;
        private DeviceInfoAdapter adapter;
        private LinearLayout connectedLayout;
        private Button disconnectButton;
        private LinearLayout disconnectedLayout;
        private TextView disconnectedTitleText;

        private RelativeLayout checkingFirmwareView;
        private Button updateFwButton;
        private TextView otaInfoText;
        private LinearLayout updateFirmwareView;

        public DeviceInfoFragment()
        {
            Title = TK.Devices.SensorInfoTitle.Translate();
            deviceInfoPresenter = new DeviceInfoPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup containerBase, Bundle savedInstanceState)
        {
            container = containerBase;
            View view = inflater.Inflate(Resource.Layout.fragment_device_info, containerBase, false);
            loadingView = view.FindViewById<RelativeLayout>(Resource.Id.loadingView);
            // Initial state has only the loading view visible; OnViewModelsCreated or
            // OnDeviceGotDisconnected later swaps it for the connected or disconnected layout.
            loadingView.Visibility = ViewStates.Visible;
            // The adapter gets this fragment so its rows can report edits through the
            // IDeviceInfoAdapter methods at the end of the class.
            adapter = new DeviceInfoAdapter(this);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.sectionsRecyclerView);
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(container.Context));
            connectedLayout = view.FindViewById<LinearLayout>(Resource.Id.connectedLayout);
            connectedLayout.Visibility = ViewStates.Gone;

            disconnectButton = view.FindViewById<Button>(Resource.Id.deviceInfo_disconnect);
            disconnectButton.Click += OnDisconnectButtonClick;
            disconnectedTitleText = view.FindViewById<TextView>(Resource.Id.noDeviceConnectedText);
            disconnectedTitleText.Text = TK.Devices.NoDeviceConnected.Translate();
            view.FindViewById<TextView>(Resource.Id.pleaseConnectText).Text = TK.Devices.NotConnectedPleaseConnect.Translate();
            disconnectedLayout = view.FindViewById<LinearLayout>(Resource.Id.disconnectedLayout);
            disconnectedLayout.Visibility = ViewStates.Gone;
            checkingFirmwareView = view.FindViewById<RelativeLayout>(Resource.Id.checkingFirmwareView);
            checkingFirmwareView.Visibility = ViewStates.Gone;
            updateFirmwareView = view.FindViewById<LinearLayout>(Resource.Id.updateFirmwareView);
            updateFirmwareView.Visibility = ViewStates.Gone;
            otaInfoText = view.FindViewById<TextView>(Resource.Id.otaText);
            updateFwButton = view.FindViewById<Button>(Resource.Id.updateFwButton);
            updateFwButton.Click += OnUpdateFirmwareButtonClick;

            return view;
        }
        
        public override async void OnResume()
        {
            base.OnResume();
            // Init is awaited before PostInit so the second step sees what Init set up; since this
            // runs on every resume, returning to the screen repeats both.
            await deviceInfoPresenter.Init();
            deviceInfoPresenter.PostInit();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Cleanup runs when the view is torn down, after which the view fields above refer to
            // a discarded layout.
            deviceInfoPresenter.Cleanup();
        }
        
        private void OnDisconnectButtonClick(object sender, EventArgs e)
        {
            // Without a device there is nothing to disconnect, and ShowDisconnectPopup reads
            // CurrentDevice.Name, which would throw on null.
            if (deviceInfoPresenter?.CurrentDevice is null)
            {
                return;
            }

            ShowDisconnectPopup(OnDisconnectOkClick, OnDisconnectCancelClick);
        }
        
        private void OnDisconnectOkClick(object sender, EventArgs e)
        {
            // Disconnects, then leaves this screen, since its content belongs to a connected
            // device.
            deviceInfoPresenter.CurrentDevice?.Disconnect();
            NavigationService.NavigateBack();
        }

        /// <summary>
        /// Cancel leaves the device connected and needs no action here.
        /// </summary>
        private void OnDisconnectCancelClick(object sender, EventArgs e)
        {
        }

        private void OnUpdateFirmwareButtonClick(object sender, EventArgs e)
        {
            deviceInfoPresenter.PerformOtaClicked();
        }

        private void ShowDisconnectPopup(EventHandler okEvent, EventHandler cancelEvent)
        {
            // The popup helper exists only on PopupActivity; under any other host the disconnect
            // button does nothing.
            if (!(Activity is PopupActivity parent))
            {
                return;
            }

            parent.ShowTitleTextPopupWithButtonsAndCallbacks(
                View,
                TK.Devices.DisconnectSensor.Translate(),
                TK.Devices.DisconnectSensorBodyArg(deviceInfoPresenter.CurrentDevice.Name).Translate(),
                TK.Yes.Translate(),
                TK.No.Translate(),
                okEvent, cancelEvent);
        }
        
        /// <summary>
        /// Unlike most callbacks, this one touches views directly without RunOnUiThread, so it must
        /// be called on the UI thread.
        /// </summary>
        public void OnViewModelsCreated(List<DeviceSectionViewModel> sectionViewModels)
        {
            loadingView.Visibility = ViewStates.Gone;
            connectedLayout.Visibility = ViewStates.Visible;
            adapter.ViewModels = sectionViewModels;
            // A full refresh, since the whole section list is replaced at once.
            adapter.NotifyDataSetChanged();
        }

        public void OnDeviceGotDisconnected()
        {
            // Hides both the list and the loading view so the disconnected message is the only
            // content, whatever state the screen was in.
            Activity?.RunOnUiThread(() =>
            {
                connectedLayout.Visibility = ViewStates.Gone;
                loadingView.Visibility = ViewStates.Gone;
                disconnectedLayout.Visibility = ViewStates.Visible;
            });
        }

        public void OnBatteryLow()
        {
            // Skips the message once the fragment is no longer added, when its Activity and
            // container can't be used.
            if (!IsAdded)
            {
                return;
            }
				
            Activity?.RunOnUiThread(() =>
            {
                container.MakeWithLongDuration(TK.Devices.LowBatteryLevelMsg.Translate()).Show();
            });
        }

        public void OnInvalidGreaseDensity(XString message)
        {
            if (!IsAdded)
            {
                return;
            }
				
            Activity?.RunOnUiThread(() =>
            {
                container.MakeWithLongDuration(message.Translate()).Show();
            });
        }

        public void OnCheckFirmwareStart()
        {
            Activity?.RunOnUiThread(() =>
            {
                checkingFirmwareView.Visibility = ViewStates.Visible;
            });
        }

        public void OnCheckFirmwareDone()
        {
            Activity?.RunOnUiThread(() =>
            {
                checkingFirmwareView.Visibility = ViewStates.Gone;
            });
        }

        public void OnShowUpdateFirmwareTime(float time)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The time is truncated, not rounded, before formatting: 4.9 becomes 4.
                otaInfoText.Text = TK.Devices.OtaInfoText((int)time).Translate();
                updateFirmwareView.Visibility = ViewStates.Visible;
            });   
        }

        public void OnShowUpdateQuickCollect2Firmware()
        {
            Activity?.RunOnUiThread(() =>
            {
                otaInfoText.Text = TK.Devices.UpdateQuickCollect2Firmware.Translate();
                updateFirmwareView.Visibility = ViewStates.Visible;
                // A launch intent exists only if the app is installed, which picks the Open or
                // Download label; OnOpenQuickCollectApp repeats this lookup when it runs.
                var launchIntent = Context?.PackageManager?.GetLaunchIntentForPackage(QUICK_COLLECT_PACKAGE);
                updateFwButton.Text = launchIntent != null
                    ? TK.Devices.OpenQuickCollect.Translate()
                    : TK.Devices.DownloadQuickCollect.Translate();
                updateFwButton.Visibility = ViewStates.Visible;
            });
        }

        public void OnOpenQuickCollectApp()
        {
            var intent = Context?.PackageManager?.GetLaunchIntentForPackage(QUICK_COLLECT_PACKAGE);
            if (intent is not null)
            {
                // NewTask starts the other app in its own task rather than on this app's back
                // stack.
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            else
            {
                try
                {
                    // Tries the store's market scheme first; if no activity can handle it,
                    // StartActivity throws ActivityNotFoundException and the web listing is opened
                    // instead.
                    var uri = Android.Net.Uri.Parse($"market://details?id={QUICK_COLLECT_PACKAGE}");
                    StartActivity(new Intent(Intent.ActionView).SetData(uri));
                }
                catch (ActivityNotFoundException)
                {
                    var uri = Android.Net.Uri.Parse($"https://play.google.com/store/apps/details?id={QUICK_COLLECT_PACKAGE}");
                    StartActivity(new Intent(Intent.ActionView).SetData(uri));
                }
            }
        }

        public void OnHideUpdateFirmwareTime()
        {
            Activity?.RunOnUiThread(() =>
            {
                updateFirmwareView.Visibility = ViewStates.Gone;
            });
        }

        public void OnDeviceName(XString name)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Replaces the generic title set in the constructor with the translated device
                // name.
                Title = name.Translate();
            });
        }

        public void OnPerformOta()
        {
            // Opened with replace: false, so this fragment is not replaced by the OTA screen.
            NavigationService.NavigateTo(new DeviceOtaFragment(), replace: false);
        }

        public void SetAutomationIds(string disconnectButtonId, string emptyStateTextId)
        {
            disconnectButton.ContentDescription = disconnectButtonId;
            disconnectedTitleText.ContentDescription = emptyStateTextId;
        }

        /// <summary>
        /// This and the next three methods pass values edited in the adapter's rows straight to the
        /// presenter.
        /// </summary>
        public void OnDeviceNameChanged(string deviceName)
        {
            deviceInfoPresenter.SetGreaseGunName(deviceName);
        }

        public void OnLubricantChanged(string lubricant)
        {
            deviceInfoPresenter.SetGreaseType(lubricant);
        }

        public void OnGreaseDensityChanged(string density)
        {
            deviceInfoPresenter.SetGreaseDensity(density);
        }

        public void SwitchChanged(bool isChecked)
        {
            deviceInfoPresenter.DefaultSwitchChanged(isChecked);
        }

        public void OnSettingsTitleLongClick()
        {
            // A long press on the settings title opens a debug screen without replacing this one.
            NavigationService.NavigateTo(new TLGB20DebugFragment(), replace: false);
        }
    }
}
