using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J6: the tab shell opens onboarding once per user.
public class OnBoardingTests
{
    [Fact]
    public async Task OnboardingOpensOnce()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        var (shell, shellScreen) = FakeView.Create<IMainTabBarView>();
        await new MainTabBarPresenter(shell).ShowOnboardingIfNeeded();
        Assert.Single(shellScreen.Of(nameof(IMainTabBarView.OnShowOnboardingScreens)));

        // The next start of the tab shell does not open it again.
        var (next, nextScreen) = FakeView.Create<IMainTabBarView>();
        await new MainTabBarPresenter(next).ShowOnboardingIfNeeded();
        Assert.Empty(nextScreen.Of(nameof(IMainTabBarView.OnShowOnboardingScreens)));
    }
}
