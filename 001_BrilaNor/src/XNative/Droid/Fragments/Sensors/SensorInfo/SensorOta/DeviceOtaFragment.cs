/*
 * Shows the progress of a device OTA update driven by DeviceOtaPresenter. The presenter is created
 * in the constructor and started in OnCreate. While the screen is shown it blocks back navigation
 * and hides MainActivity's bottom navigation; OnDestroy restores back navigation and disposes the
 * presenter. The presenter reports progress, failure, success and retry start through
 * IDeviceOtaView, and each callback switches to the UI thread. A plain failure offers a retry or
 * leaving the screen. Success or a failure with a message returns to the previous screen after
 * bringing the bottom navigation back.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using static BrilaNor.Core.Utils.TK.Devices;

namespace BrilaNor.XNative.Droid.Fragments.Sensors.SensorInfo.SensorOta
{
    public class DeviceOtaFragment : BaseFragment, IDeviceOtaView
    {
        private View mainView;
        private TextView titleText;
        private TextView percentageText;
        private ProgressBar progressBar;
        private ConstraintLayout retryLayout;
        private TextView retryText;
        private MainActivity mainActivity;

        /// <summary>
        /// Created in the constructor, so it exists before OnCreate calls Init and before any view
        /// is inflated.
        /// </summary>
        private readonly DeviceOtaPresenter presenter;
        
        public DeviceOtaFragment()
        {
            presenter = new DeviceOtaPresenter(this);
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            await presenter.Init();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_device_ota, container, false);
            mainView = view;

            percentageText = view.FindViewById<TextView>(Resource.Id.tv_percentage);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.pb_progress_bar);
            retryLayout = view.FindViewById<ConstraintLayout>(Resource.Id.cl_retry_layout);
            retryText = view.FindViewById<TextView>(Resource.Id.tv_retry_message);
            // The retry panel stays hidden until the user chooses to retry after a failure.
            retryLayout.Visibility = ViewStates.Gone;
            titleText = view.FindViewById<TextView>(Resource.Id.tv_title);

            // this will get rid of the List and go straight to Device Info
            IsRootFragment = true;

            mainActivity = Activity as MainActivity;
            // Back navigation is blocked for as long as the update screen exists. OnDestroy turns
            // it back on.
            mainActivity.ShouldAllowBack = false;
            mainActivity.SetBottomNavigationVisible(false);


            return view;
        }

        public override void OnDestroy()
        {
            // Only back navigation is restored here. The bottom navigation is shown again by the
            // dialog callbacks that leave this screen.
            mainActivity.ShouldAllowBack = true;
            presenter.Dispose();
            base.OnDestroy();
        }

        #region IDeviceOtaView

        public void OnProgress(int progress, XString progressText)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Keeps the display awake while progress arrives. Every end state below sets this
                // back to false.
                mainView.KeepScreenOn = true;
                progressBar.SetProgress(progress, true);
                percentageText.Text = progressText.Translate();
            });
        }

        public void OnFail()
        {
            Activity?.RunOnUiThread(() =>
            {
                mainView.KeepScreenOn = false;
                Context.ShowPromptDialogPositiveNegative(TK.Devices.OtaFailTitle, TK.Devices.OtaFail, TK.OKButtonTitle, TK.CancelButtonTitle, async () =>
                {
                    titleText.Visibility = ViewStates.Gone;
                    // The OK path resets the UI to a connecting state and empties the bar before
                    // awaiting RetryUpload. OnRetryStarted later restores the title and hides this
                    // panel.
                    retryText.Text = TK.Points.ConnectingTo(presenter.DeviceName()).Translate();
                    retryLayout.Visibility = ViewStates.Visible;
                    progressBar.SetProgress(0, true);
                    await presenter.RetryUpload();
                }, () =>
                {
                    // Cancel leaves the screen. The bottom navigation is restored first because
                    // this fragment hid it.
                    mainActivity.SetBottomNavigationVisible(true);
                    NavigationService.NavigateBack();
                });
            });
        }

        public void OnFailWithMessage(XString message)
        {
            Activity?.RunOnUiThread(() =>
            {
                mainView.KeepScreenOn = false;
                Context.ShowAlert(TK.Devices.OtaFailTitle.Translate(), message.Translate(), TK.OKButtonTitle.Translate(), () =>
                {
                    mainActivity.SetBottomNavigationVisible(true);
                    NavigationService.NavigateBack();
                }, false);
            });
        }

        public void OnSuccess()
        {
            Activity.RunOnUiThread(() =>
            {
                mainView.KeepScreenOn = false;
                // Unlike OnFailWithMessage, the keys are passed untranslated, and the alert has no
                // title.
                Context.ShowAlert(null, TK.Devices.OtaSuccessful, TK.OKButtonTitle, () =>
                {
                    mainActivity.SetBottomNavigationVisible(true);
                    NavigationService.NavigateBack();
                }, false);
            });
        }

        public void OnRetryStarted()
        {
            Activity.RunOnUiThread(() =>
            {
                // Swaps the retry panel back for the normal title once the presenter reports that
                // the retry is under way.
                titleText.Visibility = ViewStates.Visible;
                retryLayout.Visibility = ViewStates.Gone;
            });
        }

        #endregion
    }
}
