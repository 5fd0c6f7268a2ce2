using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J1: at start the app routes to login, or to the tabs when a stored user's session resumes.
public class StartTests
{
    [Fact]
    public async Task NoStoredUserGoesToLoginAStoredUserGoesToTheTabs()
    {
        var app = await TestApp.StartAsync();
        var (first, firstScreen) = FakeView.Create<IInitialView>();
        await new InitialPresenter(first).ResolveNavigation();
        Assert.Single(firstScreen.Of(nameof(IInitialView.NavigateToLoginView)));
        Assert.Empty(firstScreen.Of(nameof(IInitialView.NavigateToTabView)));

        await TestData.SignedInUser(app);
        // A new start begins without a session in memory.
        var session = app.Get<ISessionUserService>();
        session.ClearActiveUser(app.Get<Foundation.ILogger>());
        session.CurrentlySelectedCompanyId = null;

        var (second, secondScreen) = FakeView.Create<IInitialView>();
        await new InitialPresenter(second).ResolveNavigation();

        Assert.Single(secondScreen.Of(nameof(IInitialView.NavigateToTabView)));
        Assert.Empty(secondScreen.Of(nameof(IInitialView.NavigateToLoginView)));
        Assert.Equal(TestData.Email, session.ActiveUser.Email);
        Assert.Equal(TestData.CompanyId, session.CurrentlySelectedCompanyId);
        // The user's tables are open for the tabs: a user setting is written and read back.
        await app.Get<IUserSettings>().SetBool("probe", true);
        Assert.True(await app.Get<IUserSettings>().GetBool("probe"));
    }
}
