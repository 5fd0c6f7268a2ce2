/*
 * Binds a live-reading screen to a LiveReadingPresenter. OnCreateView inflates the layout and
 * finds a gauge, a value text and a status icon inside each of three cards. It then builds the
 * presenter from the gauges' CoreGauge objects. The presenter drives the screen through the
 * view-interface callbacks, which swap the connected and not-connected layouts, write
 * value-plus-unit text and status icons, dim the layout during progress and open the results
 * activity. OnResume awaits the presenter's InitView on every resume, and OnDestroyView stops live
 * readings. A settings menu item, active while the fragment is resumed, navigates to the settings
 * fragment.
 */
namespace BrilaNor.XNative.Droid.Fragments.LiveReading;

using Android.Content;
using Android.OS;
using AndroidX.ConstraintLayout.Widget;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Activities.LiveReading;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using Google.Android.Material.Card;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.CustomViewComponents.Gauges;
using AndroidX.Core.Text;
using AndroidX.Core.View;
using AndroidX.Lifecycle;
using Microsoft.Maui.ApplicationModel;

public class LiveReadingFragment : BaseFragment, ILiveReadingView, IBannerView, IMenuProvider
{
    /// <summary>
    /// Created at the end of OnCreateView; every view callback below assumes OnCreateView has
    /// already assigned the fields it touches.
    /// </summary>
    private LiveReadingPresenter presenter;

    private DroidLevelGauge velocityGauge;
    private DroidLevelGauge geGauge;
    private DroidLevelGauge tempGauge;
    private TextView velocityValueText;
    private TextView geValueText;
    private TextView tempValueText;
    private ImageView velocityStatusImage;
    private ImageView geStatusImage;
    private ImageView tempStatusImage;
    private CALNORAPrimaryButton measureButton;
    private TextView emptyStateTextView;
    private ConstraintLayout connectedLayout;
    private AlertBanner alertBanner;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_live_reading, container, false);
        Title = LiveReadingPresenter.Title.Translate();

        // All three cards use the same child ids (gauge, value, icon_status, title), so each
        // lookup goes through its card first; a lookup on the root view would return the first
        // matching descendant for every card.
        velocityGauge = view.FindViewById<MaterialCardView>(Resource.Id.card_velocity).FindViewById<DroidLevelGauge>(Resource.Id.gauge);
        geGauge = view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<DroidLevelGauge>(Resource.Id.gauge);
        tempGauge = view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<DroidLevelGauge>(Resource.Id.gauge);

        velocityValueText = view.FindViewById<MaterialCardView>(Resource.Id.card_velocity).FindViewById<TextView>(Resource.Id.value);
        geValueText = view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<TextView>(Resource.Id.value);
        tempValueText = view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<TextView>(Resource.Id.value);

        velocityValueText.ContentDescription = "Velocity value";
        geValueText.ContentDescription = "Enveloped acceleration value";
        tempValueText.ContentDescription = "Temperature value";

        velocityStatusImage = view.FindViewById<MaterialCardView>(Resource.Id.card_velocity).FindViewById<ImageView>(Resource.Id.icon_status);
        geStatusImage = view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<ImageView>(Resource.Id.icon_status);
        tempStatusImage = view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<ImageView>(Resource.Id.icon_status);

        measureButton = view.FindViewById<CALNORAPrimaryButton>(Resource.Id.button_measure);
        // The lambda reads the presenter field when the click happens, so attaching it before the
        // presenter is assigned below still works.
        measureButton.Click += (_, _) => presenter.CollectDataTapped();

        emptyStateTextView = view.FindViewById<TextView>(Resource.Id.text_empty);
        var title = TK.LiveReading.NotConnectedTitle.Translate();
        var message = TK.LiveReading.NotConnectedMessage.Translate();
        // Title and message are combined into one formatted string, parsed with the legacy HTML
        // mode and shown in the empty-state text.
        emptyStateTextView.TextFormatted = HtmlCompat.FromHtml($"<h1'>{title}</h1>{message}", HtmlCompat.FromHtmlModeLegacy);

        connectedLayout = view.FindViewById<ConstraintLayout>(Resource.Id.layout_measurements_connected);
        // Stays hidden until OnSensorConnected(true) makes it visible.
        connectedLayout.Visibility = ViewStates.Gone;

        // Only the two non-velocity cards get a translated title here; the velocity card keeps the
        // title from its layout.
        view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<TextView>(Resource.Id.title).Text = TK.MeasurementTypes.EnvelopedAcceleration.Translate();
        view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<TextView>(Resource.Id.title).Text = TK.MeasurementTypes.Temperature.Translate();

        alertBanner = view.FindViewById<AlertBanner>(Resource.Id.alert_banner);

        // The gauges are passed as velocity, temperature, ge, which differs from the results
        // screen's order, so match each presenter's constructor when editing.
        presenter = new LiveReadingPresenter(this, velocityGauge.CoreGauge, tempGauge.CoreGauge, geGauge.CoreGauge);

        // With this lifecycle owner and Resumed state, AndroidX adds the menu only while the
        // fragment is at least resumed and removes it when it drops below that state.
        Activity?.AddMenuProvider(this, this, Lifecycle.State.Resumed);

        return view;
    }

    /// <summary>
    /// Runs InitView on every resume, including a return from the settings fragment; as an async
    /// void override, nothing awaits it.
    /// </summary>
    public override async void OnResume()
    {
        base.OnResume();
        await presenter.InitView();
    }

    public override void OnDestroyView()
    {
        // Readings are stopped before the base teardown, while the view fields the presenter's
        // callbacks write to still exist.
        presenter.StopLiveReadings();
        base.OnDestroyView();
    }

    /// <summary>
    /// Assigned in SetAutomationIdPrefix; if the menu is built before that call, the item gets a
    /// null content description.
    /// </summary>
    private string settingsButtonId;

    public void OnCreateMenu(IMenu menu, MenuInflater inflater)
    {
        inflater.Inflate(Resource.Menu.menu_settings, menu);
        var item = menu.FindItem(Resource.Id.item_menu_settings);
        // The content description serves as the item's automation id.
        item.SetContentDescription(settingsButtonId);
    }

    public bool OnMenuItemSelected(IMenuItem item)
    {
        // Ignores selections when the fragment is no longer attached, because navigation needs a
        // host.
        if (!IsAdded) return false;

        if (item.ItemId != Resource.Id.item_menu_settings) return false;

        NavigateTo(new LiveReadingSettingsFragment());
        return true;
    }

    /// <summary>
    /// Posted to the main thread so the presenter can report connection changes from any thread.
    /// When connected is true, the measure button and measurements show and the empty-state text
    /// hides; when false, the reverse.
    /// </summary>
    public void OnSensorConnected(bool connected)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            measureButton.Visibility = connected.BoolToVisibility();
            emptyStateTextView.Visibility = connected.InvBoolToVisibility();
            connectedLayout.Visibility = connected.BoolToVisibility();
        }); 
    }

    /// <summary>
    /// These three visibility setters are not marshaled to the main thread, so callers must already
    /// be on the UI thread.
    /// </summary>
    public void VelocityGaugeVisibility(bool visible)
    {
        velocityGauge.Visibility = visible.BoolToVisibility();
    }

    public void TempGaugeVisibility(bool visible)
    {
        tempGauge.Visibility = visible.BoolToVisibility();
    }

    public void GeGaugeVisibility(bool visible)
    {
        geGauge.Visibility = visible.BoolToVisibility();
    }

    /// <summary>
    /// The value arrives already formatted; for example, value "2.5" with a unit that translates to
    /// "mm/s" shows "2.5 mm/s". Invalidate redraws the gauge, whose CoreGauge state the presenter
    /// updates.
    /// </summary>
    public void OnUpdateVelocityStatus(string value, XString unit, ThresholdLevels level)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            velocityValueText.Text = $"{value} {unit.Translate()}";
            velocityGauge.Invalidate();
            velocityStatusImage.ImageFromLevel(level);
        });
    }

    public void OnUpdateGeStatus(string value, XString unit, ThresholdLevels level)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            geValueText.Text = $"{value} {unit.Translate()}";
            geGauge.Invalidate();
            geStatusImage.ImageFromLevel(level);
        });
    }

    public void OnUpdateTempStatus(string value, XString unit, ThresholdLevels level)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            tempValueText.Text = $"{value} {unit.Translate()}";
            tempGauge.Invalidate();
            tempStatusImage.ImageFromLevel(level);
        });
    }

    public void OnOpenResultsView()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The property pattern passes only for a non-null activity that is not finishing, so a
            // detached or closing screen opens nothing.
            if (Activity is not { IsFinishing: false }) return;

            var intent = new Intent(Activity, typeof(LiveReadingResultsActivity));
            try
            {
                StartActivity(intent);    
            }
            finally
            {
                // The Intent wrapper is disposed once StartActivity returns or throws.
                intent?.Dispose();
            }
        });
    }

    public void OnShowProgress(bool show, bool connected)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            measureButton.Loading = show;
            // Showing progress fades the layout to half opacity over 300 ms, and hiding it
            // restores full opacity; passing a null listener clears any listener left on the
            // shared animator.
            connectedLayout.Animate()?.Alpha(show ? 0.5f : 1f).SetDuration(300).SetListener(null);
        });
    }

    /// <summary>
    /// With prefix "LiveReading" the measure button gets "LiveReading.button_measure"; the settings
    /// id is stored for the menu item built later.
    /// </summary>
    public void SetAutomationIdPrefix(string prefix)
    {
        measureButton.ContentDescription = prefix + ".button_measure";
        emptyStateTextView.ContentDescription = prefix + ".text_empty_state";

        settingsButtonId = prefix + ".button_settings";
    }

    /// <summary>
    /// The null-conditional call skips the banner when the layout has none.
    /// </summary>
    public void ShowBanner(BannerMessage message)
    {
        alertBanner?.Show(message);
    }

    public void HideBanner()
    {
        alertBanner?.Hide();
    }
}
