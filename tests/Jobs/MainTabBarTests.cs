using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J2: the tab shell shows the company, starts the app, raises the login-expired banner after the
// 6-day refresh period and follows a company change. (The app-version check needs the backend.)
public class MainTabBarTests
{
    [Fact]
    public async Task ShellStartsWithTheCompanyAndWarnsOnceTheLoginHasExpired()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        var (view, screen) = FakeView.Create<IMainTabBarView>();
        var presenter = new MainTabBarPresenter(view);
        presenter.InitView();

        Assert.True(await presenter.Populate());
        Assert.Equal("Company", screen.Last<string>(nameof(IMainTabBarView.OnSetCompanyName)));
        Assert.True(app.Get<IMainAppStart>().IsStarted);

        var settings = app.Get<ISQLiteSettingsRepository>();
        var banners = app.Get<IBannerMessageService>();
        await settings.UpdateRefreshTokenTimestamp(TestData.Email, DateTime.UtcNow.AddDays(-7));
        Assert.True(await presenter.CheckIfLoginExpired());
        var banner = banners.GetCurrentMessage();
        Assert.Equal("LoginExpired", banner.Id);
        Assert.True(banner.NoDismiss);

        await settings.UpdateRefreshTokenTimestamp(TestData.Email, DateTime.UtcNow.AddDays(-5));
        Assert.False(await presenter.CheckIfLoginExpired());
        Assert.Null(banners.GetCurrentMessage());

        await app.Get<IUserSettings>().SetSelectedCompany("company-2", "Harbour");
        Assert.Equal("Harbour", screen.Last<string>(nameof(IMainTabBarView.OnSetCompanyName)));
    }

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
        for (var i = 0; i < 500 && screen.Of(nameof(IMainTabBarView.OnShowCompanySelector)).Count == 0; i++)
        {
            await Task.Delay(10);
        }
        screen.Last<TaskCompletionSource<bool>>(nameof(IMainTabBarView.OnShowCompanySelector)).SetResult(false);

        Assert.False(await populate);
        Assert.False(app.Get<IMainAppStart>().IsStarted);
    }
}
