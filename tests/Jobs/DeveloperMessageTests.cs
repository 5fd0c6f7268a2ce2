using System.Reflection;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;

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
            // A new app run: the presenter's once-per-run flag starts set.
            typeof(DeveloperMessagePresenter).GetField("showMessages", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, true);

            var (view, screen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(view).InitView();
            for (var i = 0; i < 500 && screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)).Count == 0; i++)
            {
                await Task.Delay(10);
            }
            var shown = Assert.Single(screen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));
            Assert.Equal(("Upgrade Android", "Future versions will require Android 8."), ((string)shown[0], (string)shown[1]));
            ((Action)shown[2])();

            // Another route list in the same run shows nothing.
            var (other, otherScreen) = FakeView.Create<IDeveloperMessageView>();
            new DeveloperMessagePresenter(other).InitView();
            Assert.Empty(otherScreen.Of(nameof(IDeveloperMessageView.ShowDeveloperMessage)));

            // The closed message is stored as not to be shown again; the next one is up.
            var repository = app.Get<IDeveloperMessageRepository>();
            for (var i = 0; i < 500 && (await repository.GetNextMessage())?.Id == "upgrade-android"; i++)
            {
                await Task.Delay(10);
            }
            Assert.Equal("new-sensor", (await repository.GetNextMessage())?.Id);
        }
        finally
        {
            TestPlatform.DeveloperMessages.Clear();
        }
    }
}
