using BrilaNor.Tests.Support;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Activities.Login;
using BrilaNor.XNative.Droid.Activities.OnBoarding;

namespace BrilaNor.Tests.Screens;

// J1 on the host: the launcher opens login with no stored user, the tabs for a stored user.
public class StartScreenTests
{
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
        Android.App.Host.Launch(typeof(InitialActivity));
        // The first start on the tabs shows what's new over them once.
        await OnHost.Until<OnBoardingActivity>();
        OnHost.Back();
        await OnHost.Until<MainActivity>();
        await OnHost.Shows("Morning round");
        Console.WriteLine(OnHost.Screen);
    }
}
