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
        TestPlatform.DeveloperMessages.AddRange(new[]
        {
            new DeveloperMessage { Id = "upgrade-android", Title = "Upgrade Android", Message = "Future versions will require Android 8." },
            new DeveloperMessage { Id = "new-sensor", Title = "New sensor", Message = "A new sensor is supported." },
        });
        try
        {
            var app = await TestApp.StartAsync();
            await TestData.SignedInUser(app);
            // The test run is the app's run: no other test opens a route list, so this one is
            // the run's first, as after a launch.
            var (view, screen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(view).InitView();
            await Until(() => screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)).Any());
            var shown = Assert.Single(screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));
            Assert.Equal(("Upgrade Android", "Future versions will require Android 8."), ((string)shown[0], (string)shown[1]));
            ((Action)shown[2])();

            // Another route list in the same run shows nothing, though the closed message is stored as
            // not to be shown again and the next one is up (its query ran after that list's).
            var (other, otherScreen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(other).InitView();
            var repository = app.Get<IDeveloperMessageRepository>();
            await Until(async () => (await repository.GetNextMessage())?.Id == "new-sensor");
            Assert.Empty(otherScreen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));
        }
        finally
        {
            TestPlatform.DeveloperMessages.Clear();
        }
    }
}
