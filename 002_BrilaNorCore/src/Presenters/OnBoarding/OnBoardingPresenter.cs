/*
 * Builds the fixed list of onboarding pages and hands it to the view. OnBoardingViewModel pairs a
 * title and message with an image name. OnBoardingPresenter.InitView creates two such pages in
 * display order and passes the list, plus the automation ids, to IOnBoardingView.
 */
using BrilaNor.Core.Utils;
using System.Collections.Generic;

namespace BrilaNor.Core.Presenters.OnBoarding
{
    public class OnBoardingViewModel
    {
        public XString Title { get; set; }
        public XString Message { get; set; }
        public string ImagePath { get; set; }
    }

    public class OnBoardingPresenter
    {
        private readonly IOnBoardingView view;
        private List<OnBoardingViewModel> onBoardingList;

        public OnBoardingPresenter(IOnBoardingView view)
        {
            this.view = view;
        }

        public void InitView()
        {
            // Rebuilt on every InitView call, replacing any earlier list. The view receives the
            // same instance that is stored in onBoardingList.
            this.onBoardingList = new List<OnBoardingViewModel>
            {
                new OnBoardingViewModel
                {
                    Title = TK.OnBoarding.OnboardingCreateAssetTitle1,
                    Message = TK.OnBoarding.OnboardingCreateAssetMessage1,
                    ImagePath = "onboarding_screen_1"
                },
                new OnBoardingViewModel
                {
                    Title = TK.OnBoarding.OnboardingCreateAssetTitle2,
                    Message = TK.OnBoarding.OnboardingCreateAssetMessage2,
                    ImagePath = "onboarding_screen_2"
                }
            };

            this.view.SetViewModel(onBoardingList);
            this.view.SetAutomationIds("OnBoarding.text_title",
                                       "OnBoarding.button_next");
        }
    }
}
