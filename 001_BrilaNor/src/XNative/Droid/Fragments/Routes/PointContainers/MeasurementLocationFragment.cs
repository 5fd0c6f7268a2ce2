/*
 * Runs the screen for one measurement location on a route. It shows a fixed-speed RPM field, a
 * measure button, a button to view collected data, an asset image and a battery indicator, and
 * forwards user actions to a MeasurementLocationPresenter that OnCreateView creates. The presenter
 * reports back through the view-interface methods, and most of those post their UI changes to the
 * main thread. OnResume reads the node from the shared IVibrationPointPayload and initializes the
 * presenter only when a node is present; OnDestroy disposes the presenter. Collected data opens in
 * CollectedDataActivity through a launcher registered at construction, and its result either moves
 * to the next point or refreshes the UI state.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Res;
using AndroidX.Lifecycle;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.ProgressIndicator;
using Google.Android.Material.TextField;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using Android.Graphics;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.CustomViewComponents;
using Sensor.Services;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollect;
using System.Reactive.Concurrency;

namespace BrilaNor.XNative.Droid.Fragments.Routes.PointContainers
{
    /// <summary>
    /// The fragment acts as its own layout, editor, touch and activity-result listener, so each
    /// registration in OnCreateView and in the constructor passes this.
    /// </summary>
    public class MeasurementLocationFragment
               : PointFragmentBase,
                 Core.Presenters.IMeasurementLocationView,
                 View.IOnLayoutChangeListener,
                 TextView.IOnEditorActionListener,
                 View.IOnTouchListener,
                 IActivityResultCallback,
                 Core.Utils.IPermissionView,
                 IGlobalLocationView
    {
        /// <summary>
        /// Looked up in OnCreateView from hint_input, and null before that; the touch handler
        /// compares touched views against it.
        /// </summary>
        TextInputLayout hintLayout;

        /// <summary>
        /// The fixed-speed RPM field; its value is saved when it loses focus, not on each
        /// keystroke.
        /// </summary>
        TextInputEditText rpmInput;

        /// <summary>
        /// Registered in the constructor because AndroidX accepts result registrations only before
        /// the fragment is created; both OnShowCollectedData and ShowResultView launch through it.
        /// </summary>
        readonly ActivityResultLauncher collectedDataActivityLauncher;

        readonly Foundation.ILogger logger;

        Core.Presenters.MeasurementLocationPresenter presenter;

        /// <summary>
        /// Cached by SetAssetImage so that OnLayoutChange can apply the image again after each
        /// layout pass.
        /// </summary>
        byte[] imageData;

        /// <summary>
        /// Kept with imageData and also passed to the full-screen image viewer when the asset image
        /// is tapped.
        /// </summary>
        BrilaNor.Core.Models.XYCoordinate coordinate;

        readonly IMainThreadScheduler mainThreadScheduler;

        readonly IQuickCollectWorkaroundSettings workaroundSettings;

        public MeasurementLocationFragment()
        {
            // Results from CollectedDataActivity arrive in OnActivityResult on this instance.
            collectedDataActivityLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), this);
            logger = Core.TinyIoC.CoreIocContainer.Resolve<Foundation.ILogger>();
            // The scheduler, the logger and the workaround settings are resolved once here and
            // later handed to each QuickCollectSensor built in Reconnect.
            mainThreadScheduler = Core.TinyIoC.CoreIocContainer.Resolve<IMainThreadScheduler>();
            workaroundSettings = Core.TinyIoC.CoreIocContainer.Resolve<IQuickCollectWorkaroundSettings>();
        }   

        public override View OnCreateView(LayoutInflater inflater,
                                          ViewGroup container,
                                          Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            view.AddOnLayoutChangeListener(this);

            measureButton.SetOnClickListener(this);
            // The button starts hidden; the presenter reveals it later through OnShowMeasureButton
            // or OnSetUiState.
            measureButton.Visibility = ViewStates.Gone;
            viewDataButton.SetOnClickListener(this);

            hintLayout = view.FindViewById<TextInputLayout>(Resource.Id.hint_input);
            rpmInput = view.FindViewById<TextInputEditText>(Resource.Id.rpm_input);
            // A touch anywhere on the root view reaches OnTouch, which dismisses the keyboard and
            // clears focus, and that clearing in turn saves the RPM value through
            // RpmInput_FocusChange.
            view.SetOnTouchListener(this);
            hintLayout.Hint = Core.Utils.TK.Points.RPM.Translate();
            rpmInput.FocusChange += RpmInput_FocusChange;
            rpmInput.SetOnEditorActionListener(this);

            // The presenter gets this fragment as its view and as the host of each permission and
            // location helper, so its callbacks come back to the methods below.
            presenter = new Core.Presenters.MeasurementLocationPresenter(this, 
                                                         new Utils.BluetoothPermission(this), 
                                                         new Utils.GlobalLocationUtil(this), 
                                                         new Utils.LocationWhenInUsePermission(this));

            // Removed again in OnDestroyView so the image view keeps no reference to this
            // fragment.
            this.assetImageView.Click += this.OnAssetImageViewClicked;

            return view;
        }

        private void OnAssetImageViewClicked(object? sender, EventArgs e)
        {
            FullScreenAssetImageHelper.OpenFullScreenImage(Activity.SupportFragmentManager, this.assetImageView, this.coordinate);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (this.assetImageView != null)
            {
                this.assetImageView.Click -= this.OnAssetImageViewClicked;
            }
        }

        public async override void OnResume()
        {
            base.OnResume();

            var payload = Core.TinyIoC.CoreIocContainer.Resolve<Core.Presenters.IVibrationPointPayload>();
            // The node is read again on every resume, so changes made by other screens to the
            // shared payload are picked up here.
            node = payload.MultiNode;

            if (node is null)
            {
                // With no node the presenter is never initialized, and the screen keeps its
                // initial state.
                return;
            }

            await presenter.Init();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            this.presenter.Dispose();

            // The null-conditional call covers the case where the fragment's view no longer exists
            // at this point.
            View?.RemoveOnLayoutChangeListener(this);
        }

        /// <summary>
        /// The two checks are independent, so a click is matched against each button in turn.
        /// </summary>
        public override async void OnClick(View v)
        {
            if (v.Equals(measureButton))
            {
                await presenter.StartMeasurement();
            }
            if (v.Equals(viewDataButton))
            {
                presenter.ShowCollectedData();
            }
        }

        private void RpmInput_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            TextInputEditText input = sender as TextInputEditText;

            if (input is null)
            {
                return;
            }

            // The value is saved only when focus is lost and the text parses as a double, using
            // the current culture. Empty, non-numeric, zero or negative input is ignored.
            if (!e.HasFocus && Double.TryParse(input.Text, out var result))
            {
                if (result > 0)
                {
                    if (PointsActivity != null && node != null)
                    {
                        // Example: text "01480" parses to 1480, which is above 0. ParentAssetId
                        // becomes node.AssetId and PreviousFixedSpeedRpm becomes "1480", while the
                        // presenter receives the raw text "01480".
                        PointsActivity.ParentAssetId = node.AssetId;
                        PointsActivity.PreviousFixedSpeedRpm = result.ToString();
                    }
                    presenter.SetFixedSpeedRpm(input.Text);
                }
            }
        }

        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            // Clearing focus after Done fires the focus-change handler, so pressing Done saves the
            // RPM just as leaving the field does.
            if (actionId == ImeAction.Done)
            {
                this.HideKeyboard(rpmInput);
                rpmInput.ClearFocus();
            }
            // True is returned for every action, so the editor never runs its default handling,
            // including for actions other than Done.
            return true;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // The listener is attached only to the root view, so the first condition holds for
            // every touch it receives and the keyboard is dismissed each time. Returning true
            // consumes the touch.
            if (!v.Equals(rpmInput) || v.Equals(hintLayout))
            {
                this.HideKeyboard(rpmInput);
                rpmInput.ClearFocus();
            }

            return true;
        }

        public void OnShowCollectedData()
        {
            // This launch carries no extras, unlike ShowResultView, which sets
            // useMeasurementLocationService.
            Intent intent = new Intent(Activity, typeof(CollectedDataActivity));

            collectedDataActivityLauncher.Launch(intent);
        }

        public void OnActivityResult(Java.Lang.Object p0)
        {
            // A cancelled or failed result, or any callback object that is not an ActivityResult,
            // leaves the screen unchanged.
            if (p0 is not ActivityResult activityResult || activityResult.ResultCode != (int)Result.Ok)
            {
                return;
            }

            var resultData = activityResult.Data;

            if (resultData is null)
            {
                return;
            }

            // A missing extra reads as 0, which is then cast to CollectedDataViewAction; values
            // other than ContinueToNextPoint and MeasurementDeleted are ignored.
            var action = (Core.Presenters.CollectedDataViewAction)resultData.GetIntExtra("continueToNextPoint", 0);

            if (action == Core.Presenters.CollectedDataViewAction.ContinueToNextPoint)
            {
                if (!(Activity is PointsActivity pointsActivity))
                {
                    return;
                }

                // Continue is posted to the view's message queue, so it runs after this callback
                // returns rather than inside it.
                View.Post(pointsActivity.Continue);
            }
            else if (action == Core.Presenters.CollectedDataViewAction.MeasurementDeleted)
            {
                // After a deletion the presenter recomputes the UI state, which can change the
                // data button and whether the RPM field is enabled.
                presenter.RefreshUiState();
            }
        }

        public void OnLayoutChange(View v, 
                                   int left, 
                                   int top, 
                                   int right, 
                                   int bottom, 
                                   int oldLeft, 
                                   int oldTop, 
                                   int oldRight, 
                                   int oldBottom)
        {
            // This runs on every layout change, so a resize applies the cached image again;
            // nothing happens until SetAssetImage has supplied data.
            if (this.imageData != null)
            {
                this.SetupAssetImage(this.imageData, this.coordinate);
            }
        }

        /// <summary>
        /// Cancel handler for the NoDefaultFound popup; it takes no further action.
        /// </summary>
        void CancelEvent(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// OK handler for the Disconnected popup. Without a ReconnectDeviceId it does nothing;
        /// otherwise the nullable id is turned into text and the presenter connects using the
        /// factory below.
        /// </summary>
        private async void Reconnect(object sender, EventArgs e)
        {
            if (!presenter.ReconnectDeviceId.HasValue)
            {
                return;
            }

            await presenter.TryAutoConnect(presenter.ReconnectDeviceId.ToString(), device =>
            {
                // The factory wraps each device the presenter finds in a QuickCollectSensor that
                // uses this fragment's scheduler, logger and workaround settings.
                return new QuickCollectSensor(device, this.mainThreadScheduler, logger, this.workaroundSettings, "");
            });
        }

        /// <summary>
        /// Connect handler for the NoDefaultFound popup; it opens the sensors screen.
        /// </summary>
        void GoToSensors(object sender, EventArgs e)
        {
            StartActivity(new Intent(Context, typeof(SensorsActivity)));
        }

        #region IMeasurementLocationView implementation

        public void OnBluetoothStatus(bool bluetoothOn)
        {
            // Only the off state shows a popup; bluetoothOn == true leaves the screen as it is.
            if (!bluetoothOn)
            {
                PointsActivity?.ShowTextPopup(View,
                                              Core.Utils.TK.Points.BluetoothMessage.Translate(),
                                              Core.Utils.TK.OKButtonTitle.Translate());
            }
        }

        public void OnShowMeasureButton(bool show)
        {
            // Posted to the main thread so the presenter may call this from any thread.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                measureButton.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void OnSetUiState(Core.Presenters.DeviceNodeUiState uiState)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                // Each case that shows a popup first closes the open one, so popups never stack.
                // Initial, Disconnected and NoDefaultFound set the measure button to Invisible,
                // which keeps its layout space, unlike the Gone state set in OnCreateView.
                // Connected leaves the measure button to OnShowMeasureButton, and any other value
                // changes nothing.
                switch (uiState)
                {
                    case Core.Presenters.DeviceNodeUiState.Initial:
                        PointsActivity?.ClosePopup();
                        batteryContainer.Visibility = ViewStates.Gone;
                        measureButton.Visibility = ViewStates.Invisible;
                        break;
                    case Core.Presenters.DeviceNodeUiState.Connected:
                        PointsActivity?.ClosePopup();
                        batteryContainer.Visibility = ViewStates.Visible;
                        break;
                    case Core.Presenters.DeviceNodeUiState.Disconnected:
                        measureButton.Visibility = ViewStates.Invisible;
                        batteryContainer.Visibility = ViewStates.Gone;
                        PointsActivity?.ClosePopup();

                        PointsActivity?.ShowImagePopup(View,
                                                       null,
                                                       Core.Utils.TK.Points.DeviceDisconnected.Translate(),
                                                       Core.Utils.TK.Points.RetryConnectionMsg.Translate(),
                                                       null,
                                                       Core.Utils.TK.OKButtonTitle.Translate(),
                                                       null,
                                                       Reconnect);
                        break;
                    case Core.Presenters.DeviceNodeUiState.NoDefaultFound:
                        measureButton.Visibility = ViewStates.Invisible;
                        batteryContainer.Visibility = ViewStates.Gone;
                        PointsActivity?.ClosePopup();

                        PointsActivity?.ShowImagePopup(View,
                                                       null,
                                                       Core.Utils.TK.Points.DeviceNotConnected.Translate(),
                                                       Core.Utils.TK.Points.ConnectToQuickCollectToCollectMeasurement.Translate(),
                                                       Core.Utils.TK.CancelButtonTitle.Translate(),
                                                       Core.Utils.TK.Points.Connect.Translate(),
                                                       CancelEvent,
                                                       GoToSensors);
                        break;
                    case Core.Presenters.DeviceNodeUiState.Error:
                    // Error and TimedOut fall through to the same text popup.
                    case Core.Presenters.DeviceNodeUiState.TimedOut:
                        PointsActivity?.ClosePopup();
                        PointsActivity?.ShowTextPopup(View,
                                                      Core.Utils.TK.ErrorOccurred.Translate(),
                                                      Core.Utils.TK.OKButtonTitle.Translate(),
                                                      Core.Utils.TK.Points.DeviceDisconnected.Translate());
                        break;
                    case Core.Presenters.DeviceNodeUiState.Connecting:
                        PointsActivity?.ClosePopup();
                        // The spinner text includes presenter.DeviceName as read when this posted
                        // action runs.
                        PointsActivity?.ShowSpinnerPopup(View,
                                                         Core.Utils.TK.Points.ConnectingTo(presenter.DeviceName).Translate(),
                                                         true,
                                                         null);
                        break;
                }
            });
        }

        public void SetDeviceBatteryLevel(int batteryLevel)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                batteryText.Text = $"{batteryLevel}%";
                // Thresholds: values from 51 up show full, 16 to 50 show the half icon, and 15 or
                // less (including 0 or negative) show low. So 50 maps to battery_50 and 15 to
                // battery_low.
                if (batteryLevel > 50)
                {
                    batteryImage.SetImageResource(Resource.Drawable.battery_full);
                }
                else if (batteryLevel > 15)
                {
                    batteryImage.SetImageResource(Resource.Drawable.battery_50);
                }
                else
                {
                    batteryImage.SetImageResource(Resource.Drawable.battery_low);
                }
            });
        }

        public void SetPointDescription(string pointDescription)
        {
            PointsActivity?.SetPointDescription(pointDescription);
        }

        public void SetTextInputValue(string speed)
        {
            // Unlike the posted setters, this one writes the text on the caller's thread.
            rpmInput.Text = speed;
        }

        public void SetAssetImage(byte[] imageData, Core.Models.XYCoordinate coordinate)
        {
            // Null is cached too, so OnLayoutChange stops reapplying an older image, though the
            // image already shown is not cleared here.
            this.imageData = imageData;
            this.coordinate = coordinate;

            if (imageData != null)
            {
                this.SetupAssetImage(imageData, coordinate);
            }
        }

        public void SetHasData(bool hasData)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                viewDataButton.Visibility = hasData ? ViewStates.Visible : ViewStates.Gone;
                // Once data exists the RPM field is disabled, so the fixed speed cannot be edited
                // after measurements are collected.
                rpmInput.Enabled = !hasData;
            });
        }

        public void SetTextInputFocused()
        {
            rpmInput.RequestFocus();
        }

        public void AllowNavigation(bool allowNavigation)
        {
            PointsActivity?.EnableNavigation(allowNavigation);
        }

        public void SetAlarmStatus(Core.Models.Enums.AlarmStatus alarmStatus)
        {

        }

        public void SetTextInputPlaceHolder(string placeholder)
        {

        }

        public void SetHasAdditionalFile()
        {
            
        }

        public void OnShowAdditionalFile(Core.Services.AssetImage.AdditionalFileVM additionalFile)
        {
            PointsActivity?.ShowAdditionalFile(additionalFile);
        }

        public void OnDowloadingAdditionalFile(bool downloading)
        {
            PointsActivity?.SetLoadingAdditionalFiles(downloading);
        }

        public void OnShowError(Core.Utils.XString title, Core.Utils.XString text, string details)
        {
            var message = text.Translate();

            // Details are appended after a blank line: text "Failed" with details "timeout"
            // becomes "Failed\n\ntimeout".
            if (!string.IsNullOrEmpty(details))
            {
                message = message + "\n\n" + details;
            }

            PointsActivity?.ShowTextPopup(View,
                message, 
                Core.Utils.TK.OKButtonTitle.Translate(),
                title.Translate());
        }

        public void SetAutomationIds(string viewCollectedDataButtonId, string collectDataButtonId, string rpmFieldId)
        {
            // The automation ids are stored as content descriptions, which accessibility services
            // also read aloud.
            viewDataButton.ContentDescription = viewCollectedDataButtonId;
            measureButton.ContentDescription = collectDataButtonId;
            rpmInput.ContentDescription = rpmFieldId;
        }

        #endregion

        #region IPermissionView implementation
        public void OnShowPermissionDeniedAlert(Core.Utils.XString title, Core.Utils.XString message)
        {
            // The snackbar action opens this app's details page in system settings, using a
            // "package:" URI built from the package name.
            ShowSnackBar(message.Translate(), Core.Utils.TK.Devices.SystemSettings.Translate(), (a) =>
            {
                StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + global::Android.App.Application.Context.PackageName)));
            });
        }

        public Task OnShowRationaleForPermissionRequest(Core.Utils.XString rationale)
        {
            return PermissionViewHelper.ShowPermissionRationale(Activity, rationale);
        }

        public bool IsGpsProviderEnabled()
        {
            var manager = (this.Activity?.GetSystemService(Context.LocationService) as Android.Locations.LocationManager);
            // False when the fragment has no activity or the location service is unavailable, as
            // well as when GPS is off.
            return manager != null && manager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider);
        }

        public bool IsLocationEnabled()
        {
            var manager = (this.Activity?.GetSystemService(Context.LocationService) as Android.Locations.LocationManager);
            return manager != null && manager.IsLocationEnabled;
        }

        public void ShowNeedLocationPermissionsSnackBar()
        {
            ShowSnackBar(Core.Utils.TK.Devices.LocationPermissionRequiredMessage.Translate(), Core.Utils.TK.Devices.SystemSettings.Translate(), (a) =>
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.MultipleTask);
                Android.App.Application.Context.StartActivity(intent);
            });
        }

        void ShowSnackBar(string text, string buttonText, Action<View> action = null)
        {
            // A detached or finishing fragment shows nothing, so the snackbar action never runs
            // against a dead activity.
            if (Activity == null || !IsAdded || Activity.IsFinishing)
            {
                return;
            }

            // The snackbar is anchored to the first child of the activity's content frame.
            var view = (ViewGroup)(Activity.FindViewById(Android.Resource.Id.Content) as ViewGroup)?.GetChildAt(0);

            var snackBar = CustomViewComponents.SnackbarExtensions.MakeWithLongDuration(view, text);
            snackBar.SetAction(buttonText, action);
            snackBar.SetActionTextColor(ContextCompat.GetColor(Activity, Resource.Color.white));
            snackBar.Show();
        }
        #endregion

        #region Result View / Extension Sensor
        public void ShowResultView()
        {
            // Uses the same guard as ShowSnackBar, so no result screen is launched from a detached
            // or finishing fragment.
            if (Activity == null || !IsAdded || Activity.IsFinishing)
            {
                return;
            }

            var intent = new Intent(Activity, typeof(CollectedDataActivity));
            // This flag is what separates this launch from OnShowCollectedData; both results are
            // handled in OnActivityResult.
            intent.PutExtra("useMeasurementLocationService", true);
            collectedDataActivityLauncher.Launch(intent);
        }

        public Task<bool> ConfirmUseExtensionSensor(Core.Utils.XString title, Core.Utils.XString message)
        {
            // The returned task completes when the user answers the popup: false for Cancel and
            // true for Continue.
            var tcs = new TaskCompletionSource<bool>();

            this.PointsActivity?.ShowImagePopup(
                this.View, 
                null,
                title.Translate(),
                message.Translate(),
                Core.Utils.TK.CancelButtonTitle.Translate(),
                Core.Utils.TK.Continue.Translate(),
                (s, e) => tcs.SetResult(false),
                (s, e) => tcs.SetResult(true),
                true);  

            return tcs.Task;
        }
        #endregion
    }
}
