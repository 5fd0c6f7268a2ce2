/*
 * Shows the measurement results screen in portrait. It sets the layout, uses the translated
 * results text as the title and puts a LiveReadingResultsFragment into the fragment container.
 */
using AndroidX.AppCompat.App;
using Android.App;
using Android.OS;
using AndroidColor = Android.Graphics.Color;
using Android.Text.Style;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments.LiveReading;
using Android.Content.PM;
using BrilaNor.Core.Utils;

namespace BrilaNor.XNative.Droid.Activities.LiveReading
{
    [Activity(Label = "LiveReadingResultsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LiveReadingResultsActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_live_reading_results);

            Title = TK.Points.MeasurementResults
                .Translate();

            // The fragment is added only on a fresh start. After the activity is recreated, the
            // fragment manager restores the fragment itself, so adding it again would stack a
            // second copy.
            if (savedInstanceState == null)
            {
                SupportFragmentManager.BeginTransaction()
                        .SetReorderingAllowed(true)
                        .Add(Resource.Id.fragment_container, new LiveReadingResultsFragment())
                        .CommitAllowingStateLoss();
            }
        }
    }
}
