/*
 * Shows the measurements collected at a point and drives the collection screen for a
 * MeasurementLocationDataPresenter, which calls back through ICollectedDataView to update
 * progress, the list, buttons, popups and dialogs. OnCreate binds the views, hides the buttons,
 * fail header and progress overlay, and creates the presenter last. OnResume runs InitView, awaits
 * Populate and then connects listeners; OnPause disconnects them. Rows live in a
 * CollectedDataAdapter as one list of view models per row. Close returns the chosen action to the
 * caller as an int extra.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Graphics;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using System.Collections.Generic;
using System;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Models;
using BrilaNor.Core.ViewHelpers;
using BrilaNor.XNative.Droid.CustomViewComponents.Gauges;
using Android.Text;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    [Activity(Label = "CollectedDataActivity", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CollectedDataActivity : BaseCompatActivity, ICollectedDataView, IQuickCollectICPStatusErrorDialogs
    {
        /// <summary>
        /// Intent extra read in OnCreate; when the caller leaves it out, the presenter gets false.
        /// </summary>
        public const string UseMeasurementLocationService = "useMeasurementLocationService"; // bool
        /// <summary>
        /// Result extra key written by Close; it holds the CollectedDataViewAction cast to int.
        /// </summary>
        public const string ContinueToNextPoint = "continueToNextPoint";

        /// <summary>
        /// Created at the end of OnCreate. The click handlers below only call it after OnCreate has
        /// returned, so it is set by then.
        /// </summary>
        MeasurementLocationDataPresenter presenter;
        RelativeLayout collectingDataLayout;
        TextView collectingDataText;
        TextView collectingDataCountText;
        TextView collectingDataTypeText;

        CollectedDataAdapter adapter;
        RecyclerView measurementsListView;
        private Button retakeButton;
        private Button deleteButton;
        Button continueButton;
        View buttonsView;
        View failHeaderView;
        TextView failHeaderTextView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            // Below API 30 the light status bar flag is set through the older SystemUiVisibility
            // flags. From API 30 the window stops fitting system windows, so the content draws
            // behind the system bars.
            if ((int)Build.VERSION.SdkInt < 30)
            {
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
            }
            else
            {
                Window.SetDecorFitsSystemWindows(false);
            }

            SetContentView(Resource.Layout.activity_collecteddata);

            collectingDataLayout = FindViewById<RelativeLayout>(Resource.Id.collectingDataLayout);
            collectingDataText = FindViewById<TextView>(Resource.Id.collectingDataText);
            collectingDataText.Text = TK.Points.CollectingData.Translate();
            collectingDataCountText = FindViewById<TextView>(Resource.Id.collectingDataCountText);
            collectingDataTypeText = FindViewById<TextView>(Resource.Id.collectingDataTypeText);

            measurementsListView = FindViewById<RecyclerView>(Resource.Id.measurementsRecyclerView);
            buttonsView = FindViewById<LinearLayout>(Resource.Id.collectedDataButtonsView);

            retakeButton = FindViewById<Button>(Resource.Id.retakeButton);
            deleteButton = FindViewById<Button>(Resource.Id.deleteButton);
            continueButton = FindViewById<Button>(Resource.Id.continueButton);
            
            failHeaderTextView = FindViewById<TextView>(Resource.Id.failHeaderText);
            failHeaderView = FindViewById<View>(Resource.Id.failHeader);

            // The adapter starts with no measurement lists, so it shows zero rows until
            // SetMeasurements fills it.
            adapter = new CollectedDataAdapter();
            measurementsListView.SetLayoutManager(new LinearLayoutManager(this));
            measurementsListView.SetAdapter(adapter);

            continueButton.Text = TK.Continue.Translate();
            continueButton.Click += (sender, args) => presenter.ContinueTapped();

            deleteButton.Text = TK.Delete.Translate();
            deleteButton.Click += (sender, args) => presenter.DeleteTapped();

            retakeButton.Text = TK.Points.CollectedDataRetakeButtonTitle.Translate();
            retakeButton.Click += (sender, args) => presenter.RetakeButtonTapped();

            // Everything that depends on presenter state starts hidden. The presenter reveals it
            // through the Show… and Set… callbacks.
            buttonsView.Visibility = ViewStates.Gone;
            failHeaderView.Visibility = ViewStates.Gone;
            failHeaderTextView.Text = TK.Points.CollectedDataFailedHeaderText.Translate();
            collectingDataLayout.Visibility = ViewStates.Gone;

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.SetNavigationIcon(Resource.Drawable.close_icon);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            // The close icon on the toolbar goes to the presenter as a cancel instead of finishing
            // directly.
            toolbar.NavigationClick += (sender, args) => presenter.CancelButtonTapped();

            presenter = new MeasurementLocationDataPresenter(this, Intent.GetBooleanExtra(UseMeasurementLocationService, false));
        }

        protected override async void OnResume()
        {
            base.OnResume();
            if (presenter != null)
            {
                // Order matters: InitView, then an awaited Populate, then ConnectListeners, so
                // listeners attach only after the initial data is in place.
                presenter.InitView();
                await presenter.Populate();
                presenter.ConnectListeners();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            presenter.DisconnectListeners();
        }



        public void SetAutomationIds(string retakeId, string deleteId, string continueId, string closeId)
        {
            retakeButton.ContentDescription = retakeId;
            deleteButton.ContentDescription = deleteId;
            continueButton.ContentDescription = continueId;
        }

        /// <summary>
        /// Inserts the new row at index 0, so the newest measurement appears at the top. The view
        /// then scrolls there so the new row is visible.
        /// </summary>
        public void AppendMeasurement(List<MeasurementViewModel> data)
        {
            adapter.Add(0, data);
            adapter.NotifyItemInserted(0);

            measurementsListView.SmoothScrollToPosition(0);
        }

        /// <summary>
        /// The action is sent as an int. When no action is passed, the caller receives None.
        /// </summary>
        public void Close(CollectedDataViewAction action = CollectedDataViewAction.None)
        {
            // The result is always Result.Ok; the caller tells outcomes apart by the int under
            // ContinueToNextPoint, for example 0 when the enum's first value (None, by the doc
            // comment) is passed.
            var intent = new Intent();
            intent.PutExtra(ContinueToNextPoint, (int)action);
            SetResult(Result.Ok, intent);
            Finish();
        }

        public async void ConfirmDeleteMeasurements(Action<bool> result)
        {
            var response = await this.ShowAlertWithResult(TK.Unsorted.DeleteMeasurementTitle.Translate(),
                                                          TK.Unsorted.DeleteMeasurementBody.Translate(),
                                                          TK.CancelButtonTitle.Translate(),
                                                          TK.Delete.Translate());
            // Reports true only when the positive (Delete) button is chosen. Cancel or any other
            // response reports false.
            result.Invoke(response == (int)DialogButtonType.Positive);
        }

        public void HideButtons()
        {
            buttonsView.Visibility = ViewStates.Gone;
        }

        public void OnQcInvalidDeviceModel(string expectedModel)
        {
            // The popup is anchored to the activity's content root and has only an OK button with
            // no handler.
            this.ShowTextPopup(
                FindViewById<View>(Android.Resource.Id.Content),
                TK.Points.UnsupportedSensorModelMessage(expectedModel).Translate(),
                TK.OKButtonTitle.Translate(),
                null);
        }

        public void OnShowConnectExtensionPopup(XString text, XString cancelButtonText, XString retryButtonText)
        {
            // Uses the disconnected image and no title. OK runs an empty handler, so the popup
            // only dismisses.
            this.ShowImagePopup(
                FindViewById<View>(Android.Resource.Id.Content),
                Resource.Drawable.disconnected,
                null,
                text.Translate(),
                null,
                TK.OKButtonTitle.Translate(),
                null,
                (s, a) => { },
                true);
        }

        public void OnShowDisconnectExtensionPopup(XString title, XString text, XString cancelButtonText, XString retryButtonText)
        {
            // Same popup layout as the connect popup but with a title and the connected image.
            this.ShowImagePopup(
                FindViewById<View>(Android.Resource.Id.Content),
                Resource.Drawable.connected,
                title.Translate(),
               text.Translate(),
               null,
               TK.OKButtonTitle.Translate(),
               null,
               (s, a) => { },
               true);
        }

        public void OnShowFaultExtensionPopup(XString title, XString text, XString cancelButtonText, XString retryButtonText)
        {
            this.ShowImagePopup(
                FindViewById<View>(Android.Resource.Id.Content),
                Resource.Drawable.disconnected,
                title.Translate(),
                text.Translate(),
                null,
                TK.OKButtonTitle.Translate(),
                null,
                (s, a) => { },
                true);
        }

        /// <summary>
        /// Gone rather than Invisible, so the header takes no space when hidden.
        /// </summary>
        public void SetCollectionFailedHeaderVisible(bool visible)
        {
            failHeaderView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetMeasurements(List<List<MeasurementViewModel>> data)
        {
            adapter.Measurements = data;
            adapter.NotifyDataSetChanged();
        }

        public void SetProgress(string progress, XString currentMeasurementType)
        {
            collectingDataCountText.Text = progress;
            collectingDataTypeText.Text = currentMeasurementType.Translate();
        }

        public void ShowCancelButton(bool show)
        {
        }

        /// <summary>
        /// Shows the delete and continue pair and hides retake. ShowRetakeMeasurementsButton is the
        /// inverse. Both also make the container visible, while HideButtons hides only the
        /// container and keeps the children's states.
        /// </summary>
        public void ShowDeleteAndContinueButtons()
        {
            retakeButton.Visibility = ViewStates.Gone;
            deleteButton.Visibility = ViewStates.Visible;
            continueButton.Visibility = ViewStates.Visible;
            buttonsView.Visibility = ViewStates.Visible;
        }

        public void ShowAlertToConnectToSensor(Action okAction)
        {
            // Showing a dialog on a window that is gone or an activity that is finishing fails on
            // Android, so the request is dropped.
            if (Window == null || IsFinishing)
            {
                return;
            }

            this.ShowAlert(
               TK.Points.DeviceNotConnected,
                TK.Points.ConnectToQuickCollectToCollectMeasurement,
                TK.OKButtonTitle,
                okAction,
                true);
        }

        public void ShowRetakeMeasurementsButton()
        {
            retakeButton.Visibility = ViewStates.Visible;
            deleteButton.Visibility = ViewStates.Gone;
            continueButton.Visibility = ViewStates.Gone;
            buttonsView.Visibility = ViewStates.Visible;
        }

        public void SetRetakeButtonEnabled(bool enabled)
        {
            retakeButton.Enabled = enabled;
        }

        public void ShowReconnectDialog(Action onOk)
        {
            this.ShowAlert(
                TK.Points.DeviceDisconnected.Translate(),
                TK.Points.RetryConnectionMsg.Translate(),
                TK.OKButtonTitle.Translate(),
                onOk,
                true);
        }

        public void GoToDevicesTab()
        {
            // Starts SensorsActivity on top of this one. This activity stays in the back stack and
            // resumes when the devices screen finishes.
            var intent = new Intent(this, typeof(SensorsActivity));
            StartActivity(intent);
        }

        public void SetReconnectSensorLabelVisible(bool visible, XString text)
        {
            if (visible)
            {
                // While visible, a spinner popup with the translated text covers the content.
                // Hiding closes whatever popup is open, and the text is then unused.
                this.ShowSpinnerPopup(
                    FindViewById<View>(Android.Resource.Id.Content),
                    text.Translate(),
                    true, null);
            }
            else
            {
                this.ClosePopup();
            }
        }

        public void ShowProgressAnimation(bool show)
        {
            collectingDataLayout.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            // Keeps the screen awake for as long as the collecting overlay is shown, so the
            // display does not sleep during a collection.
            collectingDataLayout.KeepScreenOn = show;
        }

        public void DisableCancelButton()
        {
        }

        public void SetTitle(string title)
        {
            // The toolbar is the support action bar, so the title appears there.
            Title = title;
        }

        public void ShowError(XString title, XString message)
        {
            this.ShowAlert(title.Translate(), message.Translate(), TK.OKButtonTitle.Translate(), null, true);
        }
    }
}
