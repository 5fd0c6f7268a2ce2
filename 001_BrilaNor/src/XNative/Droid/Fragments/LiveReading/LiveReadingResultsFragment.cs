/*
 * Shows one collected measurement set in the same three cards as the live screen, using a
 * LiveReadingResultsPresenter. OnCreateView finds each card's gauge, value text and status icon,
 * and switches each gauge to left-to-right with threshold-only labels. It wires a send-email
 * button and a close button, then builds the presenter from the configured gauges. The presenter
 * fills the screen from InitView through the view callbacks: gauge visibility, value-and-status
 * updates, the timestamp line, an alert when email fails and closing of the host activity.
 */
namespace BrilaNor.XNative.Droid.Fragments.LiveReading;

using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Activities.LiveReading;
using Google.Android.Material.Card;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.XNative.Droid.CustomViewComponents.Gauges;
using Microsoft.Maui.ApplicationModel;

public class LiveReadingResultsFragment : BaseFragment, ILiveReadingResultsView
{
    private LiveReadingResultsPresenter presenter;
    
    private DroidLevelGauge velocityGauge;
    private DroidLevelGauge geGauge;
    private DroidLevelGauge tempGauge;
    private TextView velocityValueText;
    private TextView geValueText;
    private TextView tempValueText;
    private ImageView velocityStatusImage;
    private ImageView geStatusImage;
    private ImageView tempStatusImage;
    private TextView timestampText;
    private Button leftButton;
    private Button rightButton;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_live_reading_results, container, false);

        // Each lookup goes through its card because every card reuses the same child ids.
        velocityGauge = view.FindViewById<MaterialCardView>(Resource.Id.card_velocity).FindViewById<DroidLevelGauge>(Resource.Id.gauge);
        geGauge = view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<DroidLevelGauge>(Resource.Id.gauge);
        tempGauge = view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<DroidLevelGauge>(Resource.Id.gauge);
        
        velocityValueText = view.FindViewById<MaterialCardView>(Resource.Id.card_velocity).FindViewById<TextView>(Resource.Id.value);
        geValueText = view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<TextView>(Resource.Id.value);
        tempValueText = view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<TextView>(Resource.Id.value);

        velocityStatusImage = view.FindViewById<MaterialCardView>(Resource.Id.card_velocity).FindViewById<ImageView>(Resource.Id.icon_status);
        geStatusImage = view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<ImageView>(Resource.Id.icon_status);
        tempStatusImage = view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<ImageView>(Resource.Id.icon_status);

        timestampText = view.FindViewById<TextView>(Resource.Id.text_timestamp);
        
        // Orientation and label mode are set before the presenter receives the gauges, so it works
        // with gauges already configured for this screen.
        velocityGauge.CoreGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
        geGauge.CoreGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
        tempGauge.CoreGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;

        velocityGauge.CoreGauge.OnlyShowThresholdLabels = true;
        geGauge.CoreGauge.OnlyShowThresholdLabels = true;
        tempGauge.CoreGauge.OnlyShowThresholdLabels = true;

        view.FindViewById<MaterialCardView>(Resource.Id.card_ge).FindViewById<TextView>(Resource.Id.title).Text = TK.MeasurementTypes.EnvelopedAcceleration.Translate();
        view.FindViewById<MaterialCardView>(Resource.Id.card_temperature).FindViewById<TextView>(Resource.Id.title).Text = TK.MeasurementTypes.Temperature.Translate();

        leftButton = view.FindViewById<Button>(Resource.Id.button_left);
        leftButton.Text = TK.LiveReading.SendEmail.Translate();
        // The button is disabled while SendEmailTapped is awaited so repeated taps cannot start a
        // second send; it is re-enabled once that task completes.
        leftButton.Click += async (object s, EventArgs a) =>
        {
            leftButton.Enabled = false;
            await presenter.SendEmailTapped();
            leftButton.Enabled = true;
        };
        
        rightButton = view.FindViewById<Button>(Resource.Id.button_right);
        rightButton.Text = TK.LiveReading.Close.Translate();
        // Closing is delegated to the presenter, which answers through OnCloseTapped.
        rightButton.Click += (object s, EventArgs a) => presenter.CloseTapped();

        // The gauges are passed as velocity, ge, temperature, which differs from the live screen's
        // order.
        presenter = new LiveReadingResultsPresenter(this, velocityGauge.CoreGauge, geGauge.CoreGauge, tempGauge.CoreGauge);

        return view;
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        // The presenter was created in OnCreateView, which always runs before OnViewCreated.
        presenter.InitView();
    }

    /// <summary>
    /// The three visibility setters are not marshaled to the main thread, so callers must already
    /// be on the UI thread.
    /// </summary>
    public void OnShowVelocityGauge(bool visible)
    {
        velocityGauge.Visibility = visible.BoolToVisibility();
    }

    public void OnShowGeGauge(bool visible)
    {
        geGauge.Visibility = visible.BoolToVisibility();
    }

    public void OnShowTempGauge(bool visible)
    {
        tempGauge.Visibility = visible.BoolToVisibility();
    }

    /// <summary>
    /// Posted to the main thread; for example, value "2.5" with a unit that translates to "mm/s"
    /// shows "2.5 mm/s", and Invalidate redraws the gauge.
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

    public void OnUpdateTimeStamp(XString collected, string timeStamp)
    {
        // For example, a label that translates to "Collected" and a time string "12:00" show
        // "Collected: 12:00".
        timestampText.Text = $"{collected.Translate()}: {timeStamp}";
    }

    /// <summary>
    /// Context is the host activity, so this finishes only when the host is
    /// LiveReadingResultsActivity; with any other host or no host, nothing happens.
    /// </summary>
    public void OnCloseTapped()
    {
        (Context as LiveReadingResultsActivity)?.Finish();
    }

    public void OnEmailFailed(XString title, XString message)
    {
        // Returns without an alert when the fragment is detached and Context is null.
        if (Context is not { } context) return;
        context.ShowAlert(title, message);
    }

    /// <summary>
    /// With prefix "Results", the timestamp gets "Results.text_data_collected_timestamp" and the
    /// two buttons get the email and close ids.
    /// </summary>
    public void SetAutomationIdPrefix(string prefix)
    {
        timestampText.ContentDescription = prefix + ".text_data_collected_timestamp";

        leftButton.ContentDescription = prefix + ".button_send_email";
        rightButton.ContentDescription = prefix + ".button_close";
    }
}
