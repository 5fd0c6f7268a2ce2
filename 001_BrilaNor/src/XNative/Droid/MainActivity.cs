using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Fragments.More;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Login;
using BrilaNor.XNative.Droid.Activities.OnBoarding;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;
using BrilaNor.XNative.Droid.Fragments.Hierarchy;
using BrilaNor.XNative.Droid.Fragments.LiveReading;
using BrilaNor.XNative.Droid.Fragments.Routes;
using BrilaNor.XNative.Droid.Fragments.Sensors;
using BrilaNor.XNative.Droid.Services;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid
{
    /// <summary>
    /// The tab shell: a bottom navigation bar over one fragment container, with one back stack per
    /// tab kept by AndroidNavigationService. Driven by MainTabBarPresenter.
    /// </summary>
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseCompatActivity, IMainTabBarView, INavigationActivity, INavigationServiceListener, NavigationBarView.IOnItemSelectedListener
    {
        const int CompanySelectorRequestCode = 1;

        /// <summary>
        /// In the order of BottomTab and of AppTabs, so both index this table.
        /// </summary>
        static readonly (BottomTab Tab, int ItemId, XString Title)[] Tabs =
        {
            (BottomTab.Routes, Resource.Id.tab_routes, TK.Routes.RoutesTitle),
            (BottomTab.Hierarchy, Resource.Id.tab_hierarchy, TK.Assets.Title),
            (BottomTab.LiveReading, Resource.Id.tab_live_reading, TK.LiveReading.LiveReadingTitle),
            (BottomTab.Sensors, Resource.Id.tab_devices, TK.Devices.DevicesTitle),
            (BottomTab.More, Resource.Id.tab_more, TK.More.MoreTitle),
        };

        readonly HashSet<BottomTab> openedTabs = new HashSet<BottomTab>();
        BottomNavigationView bottomNavigation;
        MainTabBarPresenter presenter;
        TaskCompletionSource<bool> companySelectorCompletion;
        string companyName;
        bool showCompanyName;
        bool shouldAllowBack = true;

        public AndroidNavigationService NavigationService { get; private set; }

        /// <summary>
        /// While false, the back button does nothing (DeviceOtaFragment during a firmware update).
        /// </summary>
        public bool ShouldAllowBack { set => shouldAllowBack = value; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            // The bar must exist before the presenter, whose constructor sets the automation ids.
            bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.bottomNavigation);
            bottomNavigation.InflateMenu(Resource.Menu.bottom_navigation_menu);
            foreach (var tab in Tabs)
            {
                bottomNavigation.Menu.FindItem(tab.ItemId).SetTitle(tab.Title.Translate());
            }
            bottomNavigation.SetOnItemSelectedListener(this);

            NavigationService = new AndroidNavigationService(SupportFragmentManager, this);
            OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(OnBack));

            presenter = new MainTabBarPresenter(this);
            presenter.InitView();
            SelectTab(BottomTab.Routes);

            // Populate asks for a company when none is selected; false means the user logged out
            // there instead.
            if (await presenter.Populate())
            {
                await presenter.ShowOnboardingIfNeeded();
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            presenter.ConnectListeners();
            if (!await presenter.CheckIfCurrentVersionIsBelowMinimum())
            {
                await presenter.CheckIfUpdateIsAvailable();
            }
            await presenter.CheckIfLoginExpired();
        }

        protected override void OnPause()
        {
            presenter.DisconnectListeners();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            presenter?.CleanUp();
            base.OnDestroy();
        }

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            SelectTab(Tabs.First(t => t.ItemId == item.ItemId).Tab);
            return true;
        }

        /// <summary>
        /// A tab's root fragment is created on its first selection only; later selections show the
        /// top of the tab's stack again.
        /// </summary>
        void SelectTab(BottomTab tab)
        {
            NavigationService.BottomTabSelected(openedTabs.Add(tab) ? CreateRootFragment(tab) : null, tab);
        }

        static BaseFragment CreateRootFragment(BottomTab tab)
        {
            BaseFragment fragment = tab switch
            {
                BottomTab.Routes => new RoutesFragment(),
                BottomTab.Hierarchy => new HierarchyFunctionalLocationsFragment(),
                BottomTab.LiveReading => new LiveReadingFragment(),
                BottomTab.Sensors => new DevicesFragment(),
                _ => new MoreFragment(),
            };
            // Must be set before the fragment sets its Title, which reads it.
            fragment.IsRootFragment = true;
            return fragment;
        }

        void OnBack()
        {
            if (!shouldAllowBack)
            {
                return;
            }

            // Fragments added over the content with a back stack entry (the full-screen asset
            // image) close first.
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
            else if (NavigationService.ShouldMainActivyFinish())
            {
                Finish();
            }
            else
            {
                NavigationService.NavigateBack();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                NavigationService.NavigateBack();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public void SetBackButtonVisibility(bool visible)
        {
            SupportActionBar?.SetDisplayHomeAsUpEnabled(visible);
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// The company name is the action bar subtitle on root fragments.
        /// </summary>
        public void SetShouldShowCompanyName(bool show)
        {
            showCompanyName = show;
            if (SupportActionBar != null)
            {
                SupportActionBar.Subtitle = show ? companyName : null;
            }
        }

        public void SetBottomNavigationVisible(bool visible)
        {
            bottomNavigation.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        public void LaunchPointsActivity()
        {
            StartActivity(typeof(PointsActivity));
        }

        /// <summary>
        /// Restarts the app from its launcher in a new task, e.g. after logout.
        /// </summary>
        public void GoToInitialActivity()
        {
            StartInNewTask(typeof(InitialActivity));
        }

        public void ShowCompanySelector()
        {
            StartCompanySelector(true);
        }

        void StartCompanySelector(bool allowBack)
        {
            var intent = new Intent(this, typeof(SelectCompanyActivity));
            intent.PutExtra(SelectCompanyActivity.ShouldAllowBackKey, allowBack);
            StartActivityForResult(intent, CompanySelectorRequestCode);
        }

        void StartInNewTask(System.Type activityType)
        {
            var intent = new Intent(this, activityType);
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(intent);
            Finish();
        }

        /// <summary>
        /// SelectCompanyActivity ends with Result.Ok and either GO_TO_INITIAL_ACTIVITY (logged out)
        /// or COMPANY_DID_CHANGE.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != CompanySelectorRequestCode)
            {
                return;
            }

            var loggedOut = data?.GetBooleanExtra("GO_TO_INITIAL_ACTIVITY", false) ?? false;
            companySelectorCompletion?.TrySetResult(resultCode == Result.Ok && !loggedOut);
            companySelectorCompletion = null;

            if (loggedOut)
            {
                GoToInitialActivity();
            }
            else if (data?.GetBooleanExtra("COMPANY_DID_CHANGE", false) ?? false)
            {
                // The other tabs go back to their roots, which load the new company's data.
                NavigationService.ResetNavigationStacks(Tabs.Select(t => t.Tab).ToList());
            }
        }

        #region IMainTabBarView

        public void OnGoToStore(string url)
        {
            try
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {

            }
        }

        public void OnShowOnboardingScreens()
        {
            StartActivity(typeof(OnBoardingActivity));
        }

        /// <summary>
        /// The selector cannot be left with back; tcs completes when it returns.
        /// </summary>
        public void OnShowCompanySelector(TaskCompletionSource<bool> tcs)
        {
            companySelectorCompletion = tcs;
            StartCompanySelector(false);
        }

        public void OnSetAutomationIds(Dictionary<AppTabs, string> ids)
        {
            foreach (var (tab, id) in ids)
            {
                bottomNavigation.Menu.FindItem(Tabs[(int)tab].ItemId).SetContentDescription(id);
            }
        }

        /// <summary>
        /// Also called by the company-changed listener, which may run off the main thread.
        /// </summary>
        public void OnSetCompanyName(string companyName)
        {
            RunOnUiThread(() =>
            {
                this.companyName = companyName;
                SetShouldShowCompanyName(showCompanyName);
            });
        }

        public void GoToLoginView()
        {
            StartInNewTask(typeof(LoginActivity));
        }

        public Task<(bool didConfirm, string password)> OnShowRefreshSessionAlert(XString title, XString message, XString logout, XString cancel)
        {
            return this.ShowPromptDialogWithSecretInput(title, message, logout, cancel);
        }

        public void OnShowUpdateRequiredInfo(XString title, XString message, XString confirm, XString cancel, string url)
        {
            this.ShowPromptDialogPositiveNegative(title, message, confirm, cancel, () => OnGoToStore(url));
        }

        public void ShowDownloadOrUploadInProgressAlert(XString title, XString message)
        {
            this.ShowAlert(title, message);
        }

        #endregion
    }
}
