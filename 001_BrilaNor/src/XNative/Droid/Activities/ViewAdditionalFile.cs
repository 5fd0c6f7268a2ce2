/*
 * Shows a local file in a WebView under a black title bar. The path and title come from the "path"
 * and "title" intent extras. File loading is allowed, but scripts in file pages are barred from
 * reaching other files or origins. Pinch zoom works without on-screen buttons, and the page opens
 * fitted to width. Status bar styling depends on the API level.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace BrilaNor.XNative.Droid.Activities
{
    [Activity(Label = "ViewAdditionalFile", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ViewAdditionalFile : BaseActivity {
        private string FileURL {
            get { return "file:///"+Intent.GetStringExtra("path"); }
        }
        protected override void OnCreate(Bundle b) {
            base.OnCreate(b);
            SetContentView(Resource.Layout.activityWebViewLayout);

            var titleLayout = FindViewById<Android.Views.View>(Resource.Id.titleLayout);
            var titleView = FindViewById<TextView>(Resource.Id.titleView);
            var closeButton = FindViewById<ImageButton>(Resource.Id.btnCloseWebView);

            titleLayout.SetBackgroundColor(Color.Black);
            titleView.SetTextColor(Color.White);
            titleView.Text = Intent.GetStringExtra("title");
            
            closeButton.Click += delegate(object sender, EventArgs args) {
                Finish();
            };

            var webView = FindViewById<WebView>(Resource.Id.webView);
            // These two flags stop script in a file page from reading other file URLs or any other
            // origin. The file itself still loads because AllowFileAccess is set below.
            webView.Settings.AllowUniversalAccessFromFileURLs = false;
            webView.Settings.AllowFileAccessFromFileURLs = false;
            webView.Settings.BuiltInZoomControls = true;                     //Zoomable functionality will come here.
            webView.Settings.DisplayZoomControls = false;                     //Zoom button would be hided
            webView.Settings.JavaScriptEnabled = true;                       //Javascript has been enabled
            webView.Settings.LoadWithOverviewMode = true;                    //First zoom level to fit whole page
            webView.Settings.UseWideViewPort = true;                         //To use wide viewport
            webView.Settings.AllowFileAccess = true;

            webView.Settings.SetSupportZoom(true);
            webView.LoadUrl(FileURL);

            // Below API 30, the legacy SystemUiVisibility flag gives dark status bar icons. From
            // API 30, content is instead laid out behind the system bars.
            if ((int)Build.VERSION.SdkInt < 30)
            {
                Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar;
            }
            else
            {
                Window.SetDecorFitsSystemWindows(false);
            }
            // The status bar is set to black on every API level, matching the title bar.
            Window.SetStatusBarColor(Color.Black);
        }
    }
}
