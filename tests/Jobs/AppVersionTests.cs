using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;
using Foundation;

namespace BrilaNor.Tests.Jobs;

// The app-version check's branch beyond its screen test (Screens/BackgroundJobsTests, the forced update on login): a
// newer version that is not required is offered by a banner on the tabs that links to the store.
public class AppVersionTests
{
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
