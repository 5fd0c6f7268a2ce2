using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J42: the route list shows the next developer message once per app run; a closed one stays away.
public class DeveloperMessageTests
{
    [Fact]
    public async Task NextMessageIsShownOncePerRunAndAClosedOneIsNotShownAgain()
    {
        // The device runs Android 7: the app has a message for it.
        Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.N;
        try
        {
            var app = await TestApp.StartAsync();
            await TestData.SignedInUser(app);
            // This test runs first (FirstRunFirst), so its route list is the run's first, as after a launch.
            var (view, screen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(view).InitView();
            await Until(() => screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)).Any());
            var shown = Assert.Single(screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));
            Assert.Equal(("Upgrade Android", "Future versions of BrilaNor will require Android O or newer."), ((string)shown[0], (string)shown[1]));

            // Another route list in the same run shows nothing, though its query would run before
            // the closed message is stored as not to be shown again.
            var (other, otherScreen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(other).InitView();
            ((Action)shown[2])();
            var repository = app.Get<IDeveloperMessageRepository>();
            await Until(async () => await repository.GetNextMessage() == null);
            Assert.Empty(otherScreen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));
        }
        finally
        {
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.Tiramisu;
        }
    }
}
