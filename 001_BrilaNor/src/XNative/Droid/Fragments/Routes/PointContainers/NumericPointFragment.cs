/*
 * Shows one numeric measurement point inside PointsActivity: a text field for the value, an alarm
 * icon, and two gauges that stay hidden until a NumericPointPresenter asks for one. As
 * INumericPointView, the fragment lets the presenter drive the display through its Set and OnShow
 * methods. Typed text reaches the presenter only when the field loses focus, and tapping the
 * background or pressing Done both clear focus to get there. The presenter is built in
 * OnCreateView, initialized in OnResume before handlers are attached, detached in OnPause and
 * disposed in OnDestroy.
 */
using Android.Views;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Graphics;
using Google.Android.Material.TextField;
using BrilaNor.XNative.Droid.CustomViewComponents.Gauges;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using Microsoft.Maui.ApplicationModel;
using System;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Routes.PointContainers
{
    public class NumericPointFragment : BaseFragment, TextView.IOnEditorActionListener, INumericPointView
    {
        /// <summary>
        /// True while the field is being edited. Both the focus handler and the layout listener,
        /// which infers keyboard visibility, write to it.
        /// </summary>
        public bool IsFocused = false;
        public ImageView AlarmIcon;
        public TextInputLayout HintLayout;
        public TextInputEditText NumericInput;
        public LinearLayout HorizontalInputContainer;
        public DroidLevelGauge LevelGauge;
        public DroidCircularGauge CircularGauge;

        LinearLayout Root;

        NumericPointPresenter presenter;

        private PointsActivity PointsActivity { get => Context as PointsActivity; }

        /// <summary>
        /// Largest visible-frame bottom seen so far; stays -1 until the first layout pass.
        /// </summary>
        private int initialHeight = -1;

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_numeric_point, container, false);

            // Touching the root drops focus from the field, which runs the lost-focus branch of
            // NumericInputOnFocusChange and submits the typed value.
            view.Touch += (object sender, View.TouchEventArgs args) =>
            {
                NumericInput.ClearFocus();
            };

            AlarmIcon = view.FindViewById<ImageView>(Resource.Id.fragment_numeric_point_mobile_alarm_icon);
            HintLayout = view.FindViewById<TextInputLayout>(Resource.Id.fragment_numeric_point_text_input_layout);
            NumericInput = view.FindViewById<TextInputEditText>(Resource.Id.fragment_numeric_point_text_input_edit_hint);
            HorizontalInputContainer = view.FindViewById<LinearLayout>(Resource.Id.fragment_numeric_point_input_container);

            Root = view.FindViewById<LinearLayout>(Resource.Id.fragment_numeric_point_root);
            // Infers the soft keyboard from window height, since the visible frame shrinks while
            // it is open. Example: the first pass has bottom 2000 and sets the baseline. When the
            // keyboard opens, bottom 1200 < 2000, so IsFocused becomes true. When it closes,
            // bottom is 2000 again and IsFocused turns false.
            Root.ViewTreeObserver.GlobalLayout += (object sender, EventArgs args) =>
            {

                Rect r = new Rect();
                Root.GetWindowVisibleDisplayFrame(r);
                if (initialHeight == -1)
                {
                    // set initialHeight only the once
                    initialHeight = r.Bottom;
                }
                // Raising the baseline whenever the frame grows keeps it at the largest height
                // seen, so a first pass taken on a smaller frame does not leave a low baseline.
                if (r.Bottom > initialHeight)
                {
                    initialHeight = r.Bottom;
                }
                if (r.Bottom < initialHeight)
                {
                    if (!this.IsFocused)
                    {
                        this.IsFocused = true;
                    }
                }
                else if (this.IsFocused)
                {
                    this.IsFocused = false;
                }
            };

            LevelGauge = view.FindViewById<DroidLevelGauge>(Resource.Id.fragment_numeric_point_mobile_level_gauge);
            LevelGauge.CoreGauge.Orientation = CoreLevelGauge.GaugeOrientation.BottomToTop;
            LevelGauge.Visibility = ViewStates.Gone;

            // Both gauges get a minimum square of three quarters of the screen width, e.g. 810 px
            // on a 1080 px wide display.
            int halfScreenSize = (int)(Resources.DisplayMetrics.WidthPixels * 0.75);
            LevelGauge.SetMinimumWidth(halfScreenSize);
            LevelGauge.SetMinimumHeight(halfScreenSize);

            CircularGauge = view.FindViewById<DroidCircularGauge>(Resource.Id.fragment_numeric_point_mobile_circular_gauge);
            CircularGauge.Visibility = ViewStates.Gone;
            CircularGauge.SetMinimumWidth(halfScreenSize);
            CircularGauge.SetMinimumHeight(halfScreenSize);

            NumericInput.SetOnEditorActionListener(this);
            // Built last because it needs the CoreGauge objects of both gauges found above. The
            // gauges stay Gone until the presenter calls OnShowCircularGauge or OnShowLevelGauge.
            presenter = new NumericPointPresenter(this, CircularGauge.CoreGauge, LevelGauge.CoreGauge);
            return view;
        }

        private void AdditionalInfoClicked()
        {
            // ShowOptions is passed as the callback the presenter uses to present its options.
            presenter.OnAdditionalInformationTapped(ShowOptions);
        }

        void SetStringValue(string s)
        {
            NumericInput.Text = s;
        }

        private async void NumericInputOnFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Gaining focus only marks editing; the presenter hears about it through SetIsEditing
            // at the end.
            if (e.HasFocus && !this.IsFocused)//gained focus
            {
                IsFocused = true;
            }
            else
            {
                if (!e.HasFocus) // lost focus
                {
                    IsFocused = false;

                    // The submit task is started before the keyboard is hidden and awaited
                    // afterwards, so hiding does not wait on the presenter. SetIsEditing(false)
                    // runs only after that task completes.
                    var numericInput = sender as TextInputEditText;
                    var t = presenter.OnNumericInput(numericInput.Text);
                    HideKeyboard(numericInput);
                    await t;
                }
            }
            presenter.SetIsEditing(e.HasFocus);
        }

        public override async void OnResume()
        {
            base.OnResume();
            // Handlers are attached only after Init finishes. If the fragment was paused while
            // Init ran, IsResumed is false and nothing is attached, which matches what OnPause
            // already removed.
            await presenter.Init();
            if (!IsResumed)
            {
                return;
            }

            // Removing before adding keeps a single subscription across repeated resumes.
            NumericInput.FocusChange -= NumericInputOnFocusChange;
            NumericInput.FocusChange += NumericInputOnFocusChange;

            if (PointsActivity != null)
            {
                PointsActivity.AdditionalInfoClickedAction -= AdditionalInfoClicked;
                PointsActivity.AdditionalInfoClickedAction += AdditionalInfoClicked;
            }
        }

        public override void OnPause()
        {
            NumericInput.FocusChange -= NumericInputOnFocusChange;

            if (PointsActivity != null)
            {
                PointsActivity.AdditionalInfoClickedAction -= AdditionalInfoClicked;
            }

            base.OnPause();
        }

        public override void OnDestroy()
        {
            presenter.Dispose();
            base.OnDestroy();
        }

        private void DisplayAlertOnUiThread(string msg)
        {
            // Context is checked inside the posted action because the fragment may have detached
            // by the time it runs.
            Activity?.RunOnUiThread(() =>
            {
                if (Context == null)
                {
                    return;
                }
                this.Context.ShowAlert("", msg, null, null, true);
            });
        }

        public bool OnEditorAction(TextView v, [GeneratedEnum] Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            // Done hides the keyboard and clears focus, which triggers the lost-focus submit.
            // Returning true consumes every editor action, including ones other than Done.
            if (actionId == Android.Views.InputMethods.ImeAction.Done)
            {
                HideKeyboard(NumericInput);
                NumericInput.ClearFocus();
            }
            return true;
        }

        public void OnShowCircularGauge()
        {
            CircularGauge.Visibility = ViewStates.Visible;
        }

        public void OnShowLevelGauge()
        {
            LevelGauge.Visibility = ViewStates.Visible;
        }

        public void OnShowInvalidValueAlert(XString message)
        {
            DisplayAlertOnUiThread(message.Translate());
        }

        public void SetPointDescription(string pointDescription) => PointsActivity?.SetPointDescription(pointDescription);

        public void SetAlarmStatus(AlarmStatus alarmStatus)
        {
            // Runs on the UI thread, so callers on other threads can update the icon. Statuses
            // other than ALERT and DANGER hide the icon with Invisible, which keeps its layout
            // space.
            Activity?.RunOnUiThread(() =>
            {
                switch (alarmStatus)
                {
                    case AlarmStatus.ALERT:
                        AlarmIcon.Visibility = ViewStates.Visible;
                        AlarmIcon.SetImageResource(Resource.Mipmap.return_yellow_triangle);
                        break;
                    case AlarmStatus.DANGER:
                        AlarmIcon.Visibility = ViewStates.Visible;
                        AlarmIcon.SetImageResource(Resource.Mipmap.return_red_triangle);
                        break;
                    default:
                        AlarmIcon.Visibility = ViewStates.Invisible;
                        break;
                }
            });
        }

        public void SetTextInputValue(string value)
        {
            // Posted through the MAUI main-thread helper rather than through Activity, so it is
            // queued even when the fragment has no Activity.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SetStringValue(value);
            });
        }

        public void SetTextInputFocused()
        {
            NumericInput.RequestFocus();
        }

        public void SetTextInputPlaceHolder(string placeholder)
        {
            HintLayout.Hint = placeholder;
        }

        public void SetAutomationId(string textFieldValueId, string alarmImageId)
        {
            NumericInput.ContentDescription = textFieldValueId;
            AlarmIcon.ContentDescription = alarmImageId;
        }

        public void SetAssetImage(byte[] imageData, XYCoordinate coordinate)
        {

        }

        public void SetHasData(bool hasData)
        {

        }

        public void SetHasAdditionalFile()
        {

        }

        public void OnShowAdditionalFile(Core.Services.AssetImage.AdditionalFileVM additionalFile) => PointsActivity?.ShowAdditionalFile(additionalFile);

        public void OnDowloadingAdditionalFile(bool downloading) => PointsActivity?.SetLoadingAdditionalFiles(downloading);

        public void AllowNavigation(bool allowNavigation)
        {
            PointsActivity?.EnableNavigation(allowNavigation);
        }
    }
}
