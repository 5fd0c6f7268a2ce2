/*
 * Launcher activity shown behind the AndroidX splash screen. It sets feature flags from the launch
 * intent, then builds an InitialPresenter with itself as the view and awaits its navigation
 * decision. The two navigation methods start either the login screen or the main tab screen and
 * finish this one with no transition animation.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.SplashScreen;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.XNative.Droid.Activities.Login;

namespace BrilaNor.XNative.Droid.Activities
{
    [Activity(
        Name = "com.calnora.brilanor.InitialActivity",
        Label = "@string/app_name",
        Theme = "@style/Theme.App.Splash",
        MainLauncher = true,
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class InitialActivity : Activity, IInitialView, SplashScreen.IKeepOnScreenCondition
    {
        private InitialPresenter presenter;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            // The AndroidX splash screen must be installed before the base OnCreate runs.
            var splashScreen = this.InstallSplashScreen();

            // Intent extras are null on an ordinary launch, so a null key set is passed in that
            // case.
            AppFeatureFlags.SetFlags(this.PackageName, Intent?.Extras?.KeySet());

            base.OnCreate(savedInstanceState);

            // Because ShouldKeepOnScreen always returns true, the splash stays visible until this
            // activity is finished and replaced.
            splashScreen.SetKeepOnScreenCondition(this);
            
            presenter = new InitialPresenter(this);
            await presenter.ResolveNavigation();
        }

        public void NavigateToLoginView()
        {
            StartActivity(typeof(LoginActivity));
            // Finish removes this activity from the back stack, so Back does not return to the
            // splash.
            Finish();
            // Zero for both animations makes the switch from the splash instant.
            OverridePendingTransition(0, 0);
        }

        public void NavigateToTabView()
        {
            StartActivity(typeof(MainActivity));
            Finish();
            OverridePendingTransition(0, 0);
        }

        public bool ShouldKeepOnScreen()
        {
            return true;
        }
    }
}
