using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// The tab bar's branch the screen test (Screens/DialogScreenTests) does not take: a stored company the user
// no longer has access to asks for a company, and closing the selector keeps the app stopped.
public class MainTabBarTests
{
    [Fact]
    public async Task StoredCompanyWithoutAccessAsksForACompanyAndCancellingKeepsTheAppStopped()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await app.Get<IUserSettings>().SetSelectedCompany("company-gone", "Gone");
        var (view, screen) = FakeView.Create<IMainTabBarView>();
        var presenter = new MainTabBarPresenter(view);

        var populate = presenter.Populate();
        // The tab host shows the company selector; the user closes it without a choice.
        await Wait.Until(() => screen.Of(nameof(IMainTabBarView.OnShowCompanySelector)).Count > 0);
        screen.Last<TaskCompletionSource<bool>>(nameof(IMainTabBarView.OnShowCompanySelector)).SetResult(false);

        Assert.False(await populate);
        Assert.False(app.Get<IMainAppStart>().IsStarted);
    }
}
