/*
 * Shows trend plots for one point in a scrolling column, with a close button and a message for
 * when there is nothing to plot. OnCreate styles the status bar, looks up the views, then creates
 * the TrendPresenter and calls InitView. The ITrendView methods SetPointName and SetTrends receive
 * the name and the plot builders. SetTrends rebuilds the column from scratch, adding one OxyPlot
 * PlotView per builder.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Java.Lang;
using OxyPlot.Android;
using BrilaNor.Core.Presenters;
using static BrilaNor.Core.Utils.TK;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    [Activity(Label = "TrendHistoryActivity")]
    public class TrendHistoryActivity : BaseActivity, View.IOnClickListener, ITrendView
    {
        private LinearLayout mainContent;
        private ScrollView mainScrollView;
        private ConstraintLayout mainConstraint;
        private ImageButton closeButton;
        private TextView noDataAvailableTextView, pointName;

        private TrendPresenter presenter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.trend_history);
            
            #pragma warning disable CS0618 // Type or member is obsolete
            // Below API 30, the obsolete flag API requests a light status bar, which means dark
            // icons on the white bar set below.
            if ((int) Build.VERSION.SdkInt < 30)
            {
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility) SystemUiFlags.LightStatusBar;
            }
            else
            {
                // From API 30 on, content is laid out behind the system bars instead of being
                // inset by them.
                Window.SetDecorFitsSystemWindows(false);
            }

            Window.SetStatusBarColor(Android.Graphics.Color.White);
            #pragma warning restore CS0618 // Type or member is obsolete

            noDataAvailableTextView = FindViewById<TextView>(Resource.Id.NoDataAvailableTextView);
            mainScrollView = FindViewById<ScrollView>(Resource.Id.MainScrollView);
            mainContent = FindViewById<LinearLayout>(Resource.Id.MainContent);
            mainConstraint = FindViewById<ConstraintLayout>(Resource.Id.MainConstraint);
            // The name and close button are looked up inside mainConstraint rather than from the
            // window root.
            pointName = mainConstraint.FindViewById<TextView>(Resource.Id.PointName);
            closeButton = mainConstraint.FindViewById<ImageButton>(Resource.Id.CloseButton);
            closeButton.SetOnClickListener(this);

            presenter = new TrendPresenter(this);
            // InitView is called only after every field is assigned, so any view callback it
            // triggers finds the views ready.
            presenter.InitView();
        }

        public void SetPointName(string name) => pointName.Text = name;

        public void SetTrends(System.Collections.Generic.List<BrilaNor.Core.Plots.PlotModelBuilder> trends)
        {
            // Old plots are cleared first, so repeated calls replace the column instead of
            // appending to it; this also holds when the empty-state branch returns.
            mainContent.RemoveAllViews();

            if (trends is null || trends.Count == 0)
            {
                mainScrollView.Visibility = ViewStates.Gone;
                noDataAvailableTextView.Visibility = ViewStates.Visible;
                return;
            }

            mainScrollView.Visibility = ViewStates.Visible;
            noDataAvailableTextView.Visibility = ViewStates.Gone;

            foreach (var plot in trends)
            {
                var plotView = new PlotView(BaseContext)
                {
                    Id = View.GenerateViewId(),
                    Model = plot.Build()
                };
                // The minimum height is 65% of the screen width, truncated to an int. For example,
                // a width of 1080 gives 702.
                plotView.SetMinimumHeight((int) (ScreenExtensions.ScreenWidth(this) * 0.65));
                mainContent.AddView(plotView);
            }
        }

        public void OnClick(View v)
        {
            // Only the close button is handled; clicks from any other view are ignored.
            if (v.Equals(closeButton)) Finish();
        }
    }
}
