using BrilaNor.Core.Presenters;
using BrilaNor.Core.Presenters.OnBoarding;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J6: the tab shell opens onboarding once per user; onboarding shows its two pages.
public class OnBoardingTests
{
    [Fact]
    public async Task OnboardingOpensOnceAndShowsTwoPages()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        var (shell, shellScreen) = FakeView.Create<IMainTabBarView>();
        await new MainTabBarPresenter(shell).ShowOnboardingIfNeeded();
        Assert.Single(shellScreen.Of(nameof(IMainTabBarView.OnShowOnboardingScreens)));

        var (view, screen) = FakeView.Create<IOnBoardingView>();
        new OnBoardingPresenter(view).InitView();
        var pages = screen.Last<List<OnBoardingViewModel>>(nameof(IOnBoardingView.SetViewModel));
        Assert.Equal(new[] { TK.OnBoarding.OnboardingCreateAssetTitle1, TK.OnBoarding.OnboardingCreateAssetTitle2 }, pages.Select(p => p.Title));
        Assert.Equal(new[] { "onboarding_screen_1", "onboarding_screen_2" }, pages.Select(p => p.ImagePath));

        // The next start of the tab shell does not open it again.
        var (next, nextScreen) = FakeView.Create<IMainTabBarView>();
        await new MainTabBarPresenter(next).ShowOnboardingIfNeeded();
        Assert.Empty(nextScreen.Of(nameof(IMainTabBarView.OnShowOnboardingScreens)));
    }
}
