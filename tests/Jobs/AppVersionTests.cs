using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;
using Foundation;

namespace BrilaNor.Tests.Jobs;

// J43: the backend's app-version record gates the login screen and offers updates on the tabs.
public class AppVersionTests
{
    [Fact]
    public async Task MinimumAboveTheAppsVersionDisablesLogin()
    {
        var app = await TestApp.StartWithBackendAsync();
        var version = new Version(app.Get<IPlatformInfo>().AppVersion);
        app.Backend.Data.AppVersion.android.version.min = $"{version.Major}.{version.Minor}.{version.Build + 1}";
        var (view, screen) = FakeView.Create<ILoginView>();

        await new LoginPresenter(view).InitView();

        Assert.Single(screen.Of(nameof(ILoginView.DisableLoginElements)));
    }

    [Fact]
    public async Task NewerMinorVersionShowsTheUpdateBanner()
    {
        var app = await TestApp.StartWithBackendAsync();
        var version = new Version(app.Get<IPlatformInfo>().AppVersion);
        app.Backend.Data.AppVersion.android.version.latest = $"{version.Major}.{version.Minor + 1}.0";
        var (view, screen) = FakeView.Create<IMainTabBarView>();

        await new MainTabBarPresenter(view).CheckIfUpdateIsAvailable();

        var banner = app.Get<IBannerMessageService>().GetCurrentMessage();
        Assert.Equal("AppUpdate", banner.Id);
        banner.Action.OnTap();
        Assert.Equal(app.Backend.Data.AppVersion.android.downloadUri, screen.Last<string>(nameof(IMainTabBarView.OnGoToStore)));
    }
}
