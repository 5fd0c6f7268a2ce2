/*
 * Runs a portrait-only onboarding walkthrough in which a ViewPager2 shows one fragment per
 * OnBoardingViewModel page, with a TabLayout linked to the pager so there is one tab per page. The
 * presenter is created in OnCreate and asked to initialise the view on every resume. The
 * IOnBoardingView methods receive the pages and the content descriptions. The continue button
 * either moves to the next page or, on the last page, closes the activity, while a page-change
 * callback swaps its label.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Adapter;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using BrilaNor.Core.Presenters.OnBoarding;
using static BrilaNor.Core.Utils.TK;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments.OnBoarding;

namespace BrilaNor.XNative.Droid.Activities.OnBoarding
{
    [Activity(Label = "OnBoardingActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OnBoardingActivity : BaseCompatActivity, IOnBoardingView
    {
        private OnBoardingPresenter presenter;
        private Button continueButton;
        private OnBoardingPagerAdapter onBoardingPagerAdapter;
        private ViewPager2 onBoardingPager;
        private TextView onBoardingTitleTextView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.onboarding_activity_view);
            SupportActionBar.Hide();
            continueButton = FindViewById<Button>(Resource.Id.ContinueOnBoardingButton);
            onBoardingPager = FindViewById<ViewPager2>(Resource.Id.OnBoadingViewPager);
            onBoardingTitleTextView = FindViewById<TextView>(Resource.Id.OnBoadingTitleTextView);
            onBoardingPagerAdapter = new OnBoardingPagerAdapter(this);
            // The mediator is only created here; it links the tabs to the pager at Attach below,
            // once the pager has its adapter.
            var tabLayoutMediator = new TabLayoutMediator(FindViewById<TabLayout>(Resource.Id.TabLayout), onBoardingPager, new TabConfigurationStrategy());
            
            presenter = new OnBoardingPresenter(this);
            
            continueButton.Click += (s, a) => 
            {
                // The last index is Count - 1. With 3 pages, a click on page 2 finishes the
                // activity, and a click on page 0 or 1 scrolls smoothly to the next page.
                if(onBoardingPager.CurrentItem == onBoardingPagerAdapter.OnBoardingList.Count - 1)
                {
                    Finish();
                }
                else
                {
                    onBoardingPager.SetCurrentItem(onBoardingPager.CurrentItem+1, true);
                }
            };
            onBoardingPager.RegisterOnPageChangeCallback(new OnPageChangeCallback(continueButton));
            // TabLayoutMediator.Attach throws if the pager has no adapter yet, so the adapter must
            // be assigned before the call below.
            onBoardingPager.Adapter = onBoardingPagerAdapter;
            tabLayoutMediator.Attach();
        }
        
        protected override void OnResume()
        {
            base.OnResume();
            // This runs on each resume, not only after creation, so coming back to the activity
            // initialises the view again.
            presenter?.InitView();
        }
        
        public void SetViewModel(List<OnBoardingViewModel> vm)
        {
            // Replacing the list changes ItemCount, and NotifyDataSetChanged makes the pager and
            // its attached tabs rebuild from the new pages.
            onBoardingPagerAdapter.OnBoardingList = vm;
            onBoardingPagerAdapter.NotifyDataSetChanged();
        }
        
        public void SetAutomationIds(string titleId, string nextButtonId)
        {
            // The ids are stored as content descriptions, so UI automation can find these views by
            // them.
            onBoardingTitleTextView.ContentDescription = titleId;
            continueButton.ContentDescription = nextButtonId;
        }
    }
    
    /// <summary>
    /// Every tab is left without text or icon, but the mediator still creates one tab per page.
    /// </summary>
    class TabConfigurationStrategy : Java.Lang.Object, TabLayoutMediator.ITabConfigurationStrategy
    {
        public void OnConfigureTab(TabLayout.Tab tab, int position)
        {
        }
    }
    
    class OnPageChangeCallback : ViewPager2.OnPageChangeCallback
    {
        private readonly Button nextButton;

        public OnPageChangeCallback(Button nextButton)
        {
            this.nextButton = nextButton;
        }

        public override void OnPageSelected(int position)
        {
            // Page 0 shows the next label, and every later page shows the got-it label.
            nextButton.Text = position > 0 ? BrilaNor.Core.Utils.TK.OnBoarding.GotItButton.Translate() : BrilaNor.Core.Utils.TK.OnBoarding.NextButton.Translate();
        }
    }

    public class OnBoardingPagerAdapter : FragmentStateAdapter
    {
        public OnBoardingPagerAdapter(FragmentActivity fragmentActivity) : base(fragmentActivity)
        {
        }

        public List<OnBoardingViewModel> OnBoardingList { get; set; }
        /// <summary>
        /// A null list yields zero pages instead of throwing.
        /// </summary>
        public override int ItemCount => OnBoardingList?.Count ?? 0;

        public override AndroidX.Fragment.App.Fragment CreateFragment(int index)
        {
            var bundle = new Bundle();
            // Title and message are translated here, while the image path is passed unchanged.
            // Fragment arguments are kept by the framework when the fragment is recreated.
            bundle.PutString("onBoardingTitle", OnBoardingList[index].Title.Translate());
            bundle.PutString("onBoardingMessage", OnBoardingList[index].Message.Translate());
            bundle.PutString("onBoardingImage", OnBoardingList[index].ImagePath);
            return new OnBoardingFragment
            {
                Arguments = bundle
            };
        }
    }
}
