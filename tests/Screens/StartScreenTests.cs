using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Login;
using BrilaNor.XNative.Droid.Activities.OnBoarding;

namespace BrilaNor.Tests.Screens;

// The start and the login screen on the host.
public class StartScreenTests
{
    // The start: the launcher opens login with no stored user, the tabs for a stored user.
    [Fact]
    public async Task LauncherShowsLoginThenTheRoutesTabForAStoredUser()
    {
        var app = await TestApp.StartAsync();
        Android.App.Host.Launch(typeof(InitialActivity));
        await OnHost.Until<LoginActivity>();
        Assert.Contains("[User name]", OnHost.Screen);
        Assert.Contains("[Password]", OnHost.Screen);

        await TestData.SignedInUser(app);
        await TestData.Route(app);
        await TestApp.NewStart();
        // The first start on the tabs shows what's new over them once.
        await OnHost.LaunchToTabs();
        await OnHost.Shows("Morning round");
    }

    // Login on the host: the user types name and password on the login screen and taps Log in; a
    // wrong password shows the error there, the masked password field keeps its text hidden.
    [Fact]
    public async Task TypedCredentialsLogInToTheTabs()
    {
        await TestApp.StartWithBackendAsync();
        Android.App.Host.Launch(typeof(InitialActivity));
        await OnHost.Until<LoginActivity>();
        Assert.False(OnHost.View<Android.Widget.Button>("btnLogin").Enabled);
        OnHost.Type("userEditText", SyncSteps.Email);
        OnHost.Type("passwordEditText", "Wrong#2024");
        Assert.Contains("[**********]", OnHost.Screen);
        OnHost.Tap("btnLogin");
        await OnHost.Shows("(snackbar) Invalid user name or password");
        Assert.IsType<LoginActivity>(OnHost.Top);

        OnHost.Type("passwordEditText", SyncSteps.Password);
        OnHost.Tap("btnLogin");
        await OnHost.Until<OnBoardingActivity>();
        Assert.Equal(new[] { "MainActivity", "OnBoardingActivity" }, Android.App.Host.Activities.Select(a => a.GetType().Name));
    }
}
