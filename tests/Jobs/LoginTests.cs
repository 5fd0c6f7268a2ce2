using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// Login's rules beside its screen test (StartScreenTests): the user name is trimmed and matched without
// case, a first login sets a new password, an SSO token is exchanged, tokens are renewed. The start: the
// next start resumes the session (tabs) until the user logs out (login).
public class LoginTests
{
    [Fact]
    public async Task PasswordLoginIsResumedAtNextStartUntilLogout()
    {
        var app = await TestApp.StartWithBackendAsync();
        var (view, screen) = FakeView.Create<ILoginView>();
        var presenter = new LoginPresenter(view);
        await presenter.InitView();
        // The device clock is the test machine's (the time check compares DateTimeOffset.UtcNow
        // with the server's answer), so only the in-step case can be shown: no warning.
        Assert.Empty(screen.Of(nameof(ILoginView.ShowWarningMessage)));
        Assert.Empty(screen.Of(nameof(ILoginView.DisableLoginElements)));

        presenter.Username = " Ida.Inspector@Example.com ";
        presenter.Password = "Inspect#2024";
        await presenter.OnLoginTapped();
        Assert.Single(screen.Of(nameof(ILoginView.GoToMainPage)));

        await TestApp.NewStart();
        Assert.Equal(nameof(IInitialView.NavigateToTabView), await ResolveNavigation());
        Assert.Equal("u-1", CoreIocContainer.Resolve<ISessionUserService>().ActiveUser.Id);
        Assert.NotNull(CoreIocContainer.Resolve<IAuthService>().CurrentCredentials?.IdentityToken);

        var (more, moreScreen) = FakeView.Create<IMoreView>();
        new MorePresenter(more).Logout();
        ((Action)moreScreen.Of(nameof(IMoreView.OnRequestLogout)).Single()[4])();
        await Until(() => moreScreen.Of(nameof(IMoreView.OnLoggedOut)).Any());

        await TestApp.NewStart();
        Assert.Equal(nameof(IInitialView.NavigateToLoginView), await ResolveNavigation());
    }

    [Fact]
    public async Task FirstLoginAsksForANewPasswordThenLogsIn()
    {
        var app = await TestApp.StartWithBackendAsync();
        var (view, screen) = FakeView.Create<ILoginView>();
        var presenter = new LoginPresenter(view);
        await presenter.InitView();
        presenter.Username = "nina.new@example.com";
        presenter.Password = "Welcome#1";
        await presenter.OnLoginTapped();
        Assert.Single(screen.Of(nameof(ILoginView.PasswordUpdateNeeded)));

        var (update, updateScreen) = FakeView.Create<IUpdatePasswordView>();
        var updatePresenter = new UpdatePasswordPresenter(update);
        updatePresenter.Password = updatePresenter.ConfirmPassword = "Chosen#2025";
        await updatePresenter.UpdateAndLoginTapped();

        Assert.Single(updateScreen.Of(nameof(IUpdatePasswordView.Finish)));
        Assert.Equal("nina.new@example.com", updateScreen.Last<string>(nameof(IUpdatePasswordView.SetEmail)));
        Assert.Equal("u-3", app.Get<ISessionUserService>().ActiveUser.Id);
        Assert.Equal("Chosen#2025", app.Backend.Data.Users.Single(u => u.Id == "u-3").Password);
    }

    // Tokens are renewed 5 minutes before they expire: here the first ones have 3 s to go until then.
    [Fact]
    public async Task ResumedSessionRenewsItsTokenWithTheRefreshToken()
    {
        var app = await TestApp.StartWithBackendAsync();
        app.Backend.TokenLifetime = TimeSpan.FromMinutes(5) + TimeSpan.FromSeconds(3);
        Assert.True(await app.Get<IAuthService>().Login("ida.inspector@example.com", "Inspect#2024"));
        app.Backend.TokenLifetime = TimeSpan.FromHours(1);
        var firstToken = app.Get<IAuthService>().CurrentCredentials.IdentityToken;
        await Until(() => app.Get<IAuthTokenProvider>().IsTokenExpired());

        await TestApp.NewStart();
        Assert.Equal(nameof(IInitialView.NavigateToTabView), await ResolveNavigation());
        var auth = CoreIocContainer.Resolve<IAuthService>();
        Assert.Equal(3, (await auth.RefreshHierarchyAccess(AuthService.GQLQueryNameHierarchyGetAccessList)).Count);
        Assert.NotEqual(firstToken, auth.CurrentCredentials.IdentityToken);
        Assert.False(auth.IsLoggedInWithMsal);
    }

    // SSO: the interactive sign-in needs the Azure B2C service; from its token on the app runs here.
    [Fact]
    public async Task SsoTokenIsExchangedForASessionThatNeedsNoPasswordRefresh()
    {
        var app = await TestApp.StartWithBackendAsync();
        var b2cToken = string.Join(".", new[] { "{\"alg\":\"none\"}", "{\"emails\":[\"ida.inspector@example.com\"]}", "" }
            .Select(part => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(part)).TrimEnd('=').Replace('+', '-').Replace('/', '_')));

        Assert.True(await app.Get<IAuthService>().LoginWithMsalToken(b2cToken, true));

        await TestApp.NewStart();
        Assert.Equal(nameof(IInitialView.NavigateToTabView), await ResolveNavigation());
        Assert.True(CoreIocContainer.Resolve<IAuthService>().IsLoggedInWithMsal);
        Assert.Equal("u-1", CoreIocContainer.Resolve<ISessionUserService>().ActiveUser.Id);
        Assert.False(await CoreIocContainer.Resolve<ISessionUserService>().HasActiveUserRefreshTokenExpired());
    }

    /// <summary>The screen the start screen goes to.</summary>
    internal static async Task<string> ResolveNavigation()
    {
        var (view, screen) = FakeView.Create<IInitialView>();
        await new InitialPresenter(view).ResolveNavigation();
        return screen.Calls.Single().Method;
    }

}
